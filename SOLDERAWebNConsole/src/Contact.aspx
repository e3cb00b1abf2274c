<%@ Page Language="C#" AutoEventWireup="true" Inherits="SOLDERA.Web.NConsole.Contact" %>
