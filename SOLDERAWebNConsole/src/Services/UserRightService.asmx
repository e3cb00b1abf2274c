<%@ WebService Language="C#" Class="SOLDERA.Web.NConsole.Services.UserRightService" %>
