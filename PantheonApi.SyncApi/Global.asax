<%@ Application Codebehind="Global.asax.cs" Inherits="PantheonApi.SyncApi.WebApiApplication" Language="C#" %>
