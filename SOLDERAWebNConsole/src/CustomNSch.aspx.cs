/*
 * Serves a page built from the CUSTOM_NORMALIZE_SCH template and writes the processed text to the
 * response. Page_Load loads the template and sets the values every page shares. ProcessMain then
 * checks the user session and adds the session data and the jobid and type request values. All
 * SetValue calls must happen before Process, which produces the output.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SOLDERA.Web.Templates;
using System.Threading;
using SOLDERA.Web.BLL;
using torsatra.Common.ServiceInterfaces;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Tool;

namespace SOLDERA.Web.NConsole
{
    public partial class CustomNSch : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Runs before any template work, so it applies even if the template lookup later
                // throws.
                Tools.CacheSetNull(this);
                //load template.

                Template templateRoot = TemplateCenter.Instance["CUSTOM_NORMALIZE_SCH"];

                TemplateManager templateManager = TemplateManager.FromString(templateRoot.FileBody);

                //get function information via reflection
                TemplateHelper.InvokeFun(templateManager);

                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                //Main
                ProcessMain(templateManager);
                //Process

                string s = templateManager.Process();

                Response.Write(s);

            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        void ProcessMain(TemplateManager templateManager)
        {
            UserSession us = new UserSession(System.Web.HttpContext.Current);
            if (!us.IsMatch())
            {
                // Response.Redirect ends the request by throwing ThreadAbortException, so nothing
                // after it runs. The empty catch in Page_Load absorbs that exception.
                Response.Redirect("401.htm");
            }

            templateManager.SetValue("userSession", us);
            // The template gets the strings "true" or "false", not a bool.
            templateManager.SetValue("NormalizeReadOnly", us.IsNormalizeReadOnly() ? "true" : "false");

            #region Code Segment: Data Initialization
            //Step 1. Get parameter values:
            string str_jobId = Tools.GetRequestVal<string>(this, "jobid");
            // Both request values are HTML-encoded before they are stored, so a value such as
            // "<b>" reaches the page as "&lt;b&gt;" instead of markup.
            templateManager.SetValue("jobId", Server.HtmlEncode(str_jobId));
            string str_jobType = Tools.GetRequestVal<string>(this, "type");
            templateManager.SetValue("jobType", Server.HtmlEncode(str_jobType));
            #endregion
        }
    }
}
