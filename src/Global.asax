<%@ Application Codebehind="Global.asax.cs" Inherits="DMS.API.WebApiApplication" Language="C#" %>
