// Replacement of the user-management service that the program asks for its peer nodes and its users.
// Serves, under /bcsusrmapi/ and /usrmapi/ on port 80 (or the port given as the first argument):
//   GET  api/NodeMasters/GetNode/          -> the nodes of the data file
//   POST api/AuManagement/PostAllUser/     -> all users of the data file
//   POST api/AuManagement/PostUserDetails/ -> {Accountid} -> that user (null when none)
// Its nodes and users are read from users.json beside it (or the file given as the second argument).
// Build: mcs -r:System.Web.Extensions UserManagement.cs; run: mono UserManagement.exe
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

public static class UserManagement
{
    public static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "80";
        string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.json");
        var json = new JavaScriptSerializer();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://+:" + port + "/bcsusrmapi/");
        listener.Prefixes.Add("http://+:" + port + "/usrmapi/");
        listener.Start();
        Console.WriteLine("user management listening on port " + port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            object answer;
            int status = 200;
            try
            {
                var data = json.Deserialize<Dictionary<string, List<Dictionary<string, object>>>>(File.ReadAllText(dataFile));
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string action = context.Request.Url.AbsolutePath.TrimEnd('/');
                action = action.Substring(action.IndexOf("/api/", StringComparison.OrdinalIgnoreCase) + 1).ToLowerInvariant();
                switch (context.Request.HttpMethod + " " + action)
                {
                    case "GET api/nodemasters/getnode":
                        answer = data["Nodes"];
                        break;
                    case "POST api/aumanagement/postalluser":
                        answer = data["Users"];
                        break;
                    case "POST api/aumanagement/postuserdetails":
                        var asked = json.Deserialize<Dictionary<string, object>>(body);
                        answer = data["Users"].FirstOrDefault(u => Equals(u["Accountid"], asked["Accountid"]));
                        break;
                    default:
                        status = 404;
                        answer = "No action " + context.Request.HttpMethod + " " + action;
                        break;
                }
            }
            catch (Exception e)
            {
                status = 500;
                answer = e.Message;
            }
            byte[] reply = Encoding.UTF8.GetBytes(json.Serialize(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }
}
