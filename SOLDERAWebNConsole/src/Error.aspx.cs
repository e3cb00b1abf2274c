/*
 * Renders the ERROR template to show an application-wide error message. Page_Load builds the
 * template with the shared values. ProcessMain then adds the session, the current year, a title
 * and the error details. The title and details are read from Application state rather than from
 * the request, so every user sees the last values stored there.
 */
namespace SOLDERA.Web.NConsole
{
    using System;
    using System.Web;
    using System.Web.UI;
    using SOLDERA.Web.BLL;
    using SOLDERA.Web.Templates;
    using SOLDERA.Web.Tool;
    using SOLDERALog;

    public class Error : System.Web.UI.Page
    {
       protected void Page_Load(object sender, EventArgs e)
       {
          try
          {
             Tools.CacheSetNull(this);

             Template templateInfo = null;
             templateInfo = TemplateCenter.Instance["ERROR"];
             TemplateManager templateManager = TemplateManager.FromString(templateInfo.FileBody);
             TemplateHelper.InvokeFun(templateManager);

             templateManager.SetValue("curPageObj", this);
             templateManager.SetValue("webaddress", WebAddress.Instance);
             templateManager.SetValue("NormalizeProductName", BLL.BLL.JobBLL.GetNormalizeProductName());
             templateManager.SetValue("AnalyzeProductName", BLL.BLL.JobBLL.GetAnalyzeProductName());
             ProcessMain(templateManager);

             string pageHtml = templateManager.Process();
             Response.Write(pageHtml);
          }
          catch (System.Threading.ThreadAbortException)
          {
             // normal. do nothing here
          }
          catch (Exception ex)
          {
             SOLDERALogger.WEB.Error(this.GetType(), ex);
             throw;
          }

       }

       /// <summary>
       /// 主体部分的处理。如果在页面中需要额外传递参数，可在 templateManager中增加相应的信息。
       /// </summary>
       private void ProcessMain(TemplateManager templateManager)
       {
          UserSession userSession = new UserSession(HttpContext.Current);
          templateManager.SetValue("userSession", userSession);
          templateManager.SetValue("CorporationYear", System.DateTime.Now.Year);
          // The title falls back to a fixed text when no application name was stored.
          if (Application["appName"] != null)
          {
             templateManager.SetValue("ErrorTitle", Application["appName"] == null ? "Normalize System Error." : Application["appName"].ToString());
          }
          else
          {
             templateManager.SetValue("ErrorTitle", "Normalize System Error.");
          }
          // errorMsg lives in Application state, so it is shared across sessions and stays until
          // some other code changes it.
          if (Application["errorMsg"] != null)
          {
             string errorMsg = Application["errorMsg"].ToString();
             // The message is HTML-encoded before it reaches the template, so any markup in it
             // shows as text.
             templateManager.SetValue("ErrorDetails", Server.HtmlEncode(errorMsg));
             // When the message matches the English resource text for the API not running,
             // ignoring case, the page points the user to the web log under the console's
             // App_Data. Any other message points to the main log, which is also the choice when
             // no message is stored.
             if (errorMsg.Equals(SOLDERA.Web.NConsole.l18N.Resource_en.BDNAAPINotRunning, StringComparison.OrdinalIgnoreCase))
             {
                templateManager.SetValue("ErrorLog", @"NormalizeConsole\App_Data\log\web.log");
             }
             else
             {
                templateManager.SetValue("ErrorLog", @"log\SOLDERA.log");
             }
          }
          else
          {
             templateManager.SetValue("ErrorDetails", "");
             templateManager.SetValue("ErrorLog", @"log\SOLDERA.log");
          }
       }
    }
}
