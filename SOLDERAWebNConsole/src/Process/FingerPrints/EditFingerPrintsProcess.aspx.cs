/*
 * Renders the edit-fingerprints process page from PROCESS_FINGERPRINTS_EDITFINGERPRINTSPROCESS,
 * with seven step templates rendered separately and embedded as markup. Page_Load sets the shared
 * page values and then calls ProcessMain. ProcessMain checks the session and passes it with a
 * read-only flag, the encoded jobid and type values, and the isparent integer. It then fills one
 * Include value per step. Each step template gets its own manager with only the product names set,
 * so the page's other values are not visible inside it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using SOLDERA.Web.Tool;

namespace SOLDERA.Web.NConsole.Process.FingerPrints
{
    public class EditFingerPrintsProcess : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SOLDERA.Web.Tool.Tools.CacheSetNull(this.Page);
                SOLDERA.Web.Templates.Template template = null;
                #region Read Template
                template = SOLDERA.Web.Templates.TemplateCenter.Instance["PROCESS_FINGERPRINTS_EDITFINGERPRINTSPROCESS"];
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
            if (!userSession.IsMatch())
            {
                // The redirect aborts the thread, and Page_Load absorbs the abort, so nothing is
                // rendered for a session that does not match.
                Response.Redirect("401.htm");
            }
            templateManager.SetValue("userSession", userSession);
            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");

            var jobId = SOLDERA.Web.Tool.Tools.GetRequestVal<string>(this.Page, "jobid");
            templateManager.SetValue("jobId", Server.HtmlEncode(jobId));

            //is parent or child
            var isParent = SOLDERA.Web.Tool.Tools.GetRequestVal<int>(this.Page, "isparent");
            // GetRequestVal<int> yields an integer, so this value needs no HTML encoding, unlike
            // the string values.
            templateManager.SetValue("IsParent", isParent);

            // Each line below parses and processes one template and fetches both product names
            // again. A failure in any of them is rethrown and ends the whole page.
            templateManager.SetValue("IncludeGeneral", GetTemplateBodyByName("PROCESS_STEP_GENERAL"));
            templateManager.SetValue("IncludeConfigMgrServer", GetTemplateBodyByName("PROCESS_STEP_CONFIGMGRSERVER"));
            templateManager.SetValue("IncludeCredentials", GetTemplateBodyByName("PROCESS_STEP_CREDENTIALS"));
            templateManager.SetValue("IncludePackage", GetTemplateBodyByName("PROCESS_STEP_PACKAGE"));
            templateManager.SetValue("IncludeAdvertisement", GetTemplateBodyByName("PROCESS_STEP_ADVERTISEMENT"));
            templateManager.SetValue("IncludeSchedule", GetTemplateBodyByName("PROCESS_STEP_SCHEDULE"));
            templateManager.SetValue("IncludeLocation", GetTemplateBodyByName("PROCESS_STEP_LOCATION"));
            var type = SOLDERA.Web.Tool.Tools.GetRequestVal<string>(this.Page, "type");
            // HTML-encoded because it is taken directly from the query string.
            templateManager.SetValue("type", Server.HtmlEncode(type));
        }

        /// <summary>
        /// Renders a step template in isolation: only the two product names are available to it,
        /// and its output is returned as text.
        /// </summary>
        private string GetTemplateBodyByName(string templateName)
        {
            string templateBody = string.Empty;
            try
            {
                SOLDERA.Web.Templates.Template template = SOLDERA.Web.Templates.TemplateCenter.Instance[templateName];
                SOLDERA.Web.Templates.TemplateManager templateManagerTmp = SOLDERA.Web.Templates.TemplateManager.FromString(template.FileBody);
                templateManagerTmp.SetValue("NormalizeProductName", SOLDERA.Web.BLL.BLL.JobBLL.GetNormalizeProductName());
                templateManagerTmp.SetValue("AnalyzeProductName", SOLDERA.Web.BLL.BLL.JobBLL.GetAnalyzeProductName());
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
