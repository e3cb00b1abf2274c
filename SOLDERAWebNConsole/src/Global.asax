<%@ Application Language="C#" Inherits="SOLDERA.Web.NConsole.Global" %>
