/*
 * Renders the PROCESS_DEDUPING_RULSE template for one job. Page_Load parses the template, sets the
 * shared page and product-name values, and calls ProcessMain. ProcessMain checks the session and
 * passes it along with a read-only flag and the HTML-encoded jobid query value. The result is then
 * processed and written to the response.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace SOLDERA.Web.NConsole.Process
{
    public class DedupingRules : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SOLDERA.Web.Tool.Tools.CacheSetNull(this.Page);
                SOLDERA.Web.Templates.Template template = null;
                #region Read Template
                template = SOLDERA.Web.Templates.TemplateCenter.Instance["PROCESS_DEDUPING_RULSE"];
                #endregion
                SOLDERA.Web.Templates.TemplateManager templateManager = SOLDERA.Web.Templates.TemplateManager.FromString(template.FileBody);
                SOLDERA.Web.Templates.TemplateHelper.InvokeFun(templateManager);

                #region Public Page Object
                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", SOLDERA.Web.Tool.WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", SOLDERA.Web.BLL.BLL.JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", SOLDERA.Web.BLL.BLL.JobBLL.GetAnalyzeProductName());
                #endregion

                ProcessMain(templateManager);

                string htm = templateManager.Process();
                Response.Write(htm);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error(this.GetType(), ex);
                // A bare throw keeps the original stack trace on its way to Application_Error.
                throw;
            }
        }

        private void ProcessMain(SOLDERA.Web.Templates.TemplateManager templateManager)
        {
            var userSession = new SOLDERA.Web.Tool.UserSession(HttpContext.Current);
            // The redirect aborts the thread, so nothing below runs for a session that does not
            // match.
            if (!userSession.IsMatch())
            {
                Response.Redirect("401.htm");
            }
            templateManager.SetValue("userSession", userSession);
            // Passed as the text "true" or "false" rather than as a bool.
            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");

            var jobId = SOLDERA.Web.Tool.Tools.GetRequestVal<string>(this.Page, "jobid");
            templateManager.SetValue("JobID", Server.HtmlEncode(jobId));
        }
    }
}
