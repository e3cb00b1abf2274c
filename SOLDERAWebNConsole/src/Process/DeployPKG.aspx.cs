/*
 * Renders the PROCESS_DEPLOYPKG template for a job, with the PROCESS_STEP_LOCATION template
 * embedded as finished markup. Page_Load sets the shared page and product-name values. ProcessMain
 * checks the session and adds the encoded jobid and the rendered location step. The page template
 * is then processed and written out.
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
    public class DeployPKG : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SOLDERA.Web.Tool.Tools.CacheSetNull(this.Page);
                SOLDERA.Web.Templates.Template template = null;
                #region Read Template
                template = SOLDERA.Web.Templates.TemplateCenter.Instance["PROCESS_DEPLOYPKG"];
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
                throw;
            }
        }

        private void ProcessMain(SOLDERA.Web.Templates.TemplateManager templateManager)
        {
            var userSession = new SOLDERA.Web.Tool.UserSession(HttpContext.Current);
            // The redirect ends the request, so the page is rendered only for a matching session.
            if (!userSession.IsMatch())
            {
                Response.Redirect("~/401.htm");
            }

            var jobId = SOLDERA.Web.Tool.Tools.GetRequestVal<string>(this.Page, "jobid");
            // HTML-encoded because the value comes straight from the query string and ends up in
            // the page.
            templateManager.SetValue("JobId", Server.HtmlEncode(jobId));

            // The step template is processed on its own before being set here, so its text arrives
            // already rendered.
            templateManager.SetValue("IncludeLocation", GetTemplateBodyByName("PROCESS_STEP_LOCATION"));
        }

        /// <summary>
        /// Looks up a template by name and processes it with a fresh manager that has no values
        /// set. Any error is logged and rethrown to Page_Load.
        /// </summary>
        private string GetTemplateBodyByName(string templateName)
        {
            string templateBody = string.Empty;
            try
            {
                SOLDERA.Web.Templates.Template template = SOLDERA.Web.Templates.TemplateCenter.Instance[templateName];
                SOLDERA.Web.Templates.TemplateManager templateManagerTmp = SOLDERA.Web.Templates.TemplateManager.FromString(template.FileBody);
                templateBody = templateManagerTmp.Process();
            }
            catch (Exception ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
            return templateBody;
        }
    }
}
