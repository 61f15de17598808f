/*
 * Runs once when the application starts. It maps Web API routes that name the action in the path
 * (api/File/Documents), then MVC routes that default to Home/Index, and then registers the SQLite
 * functions CHARINDEX and REVERSE.
 */
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace DMS.API
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config =>
                config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}/{id}", new { id = RouteParameter.Optional }));
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            SqlServerFunctions.Register();
        }
    }
}
