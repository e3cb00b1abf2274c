<%@ WebHandler Language="C#" Class="SOLDERA.Web.NConsole.ashx.DowloadFile" %>
