/*
 * While JobBLL reports the normalize console as deactivated, redirects every request to the
 * deactivation page. Exceptions are .asmx web-service calls, paths containing DowloadFile.ashx,
 * and the deactivation page itself.
 */
using System;
using System.IO;
using System.Web;

namespace SOLDERA.Web.NConsole.HttpModules
{
  public class DeactivateConsoleHttpModule : IHttpModule
  {
    public void Init(HttpApplication context)
    {
      context.BeginRequest += context_BeginRequest;
    }

    private void context_BeginRequest(object sender, EventArgs e)
    {
      if (!SOLDERA.Web.BLL.BLL.JobBLL.IsNormalizeConsoleDeactivated()) return;
      var app = (HttpApplication)sender;
      var context = app.Context;
      var isWsRequest = Path.GetExtension(context.Request.FilePath).Equals(".asmx", StringComparison.OrdinalIgnoreCase);
      // The extension test ignores case, but the DowloadFile.ashx test is case-sensitive. Leaving
      // out DeactivateConsole.aspx keeps that page from redirecting to itself.
      if (!isWsRequest &&
        !context.Request.FilePath.Contains("DowloadFile.ashx") &&
        context.Request.FilePath.IndexOf("DeactivateConsole.aspx", StringComparison.OrdinalIgnoreCase) < 0)
      {
        context.Response.Redirect("~/Deactivate/DeactivateConsole.aspx");
      }
    }

    public void Dispose()
    {
    }
  }
}
