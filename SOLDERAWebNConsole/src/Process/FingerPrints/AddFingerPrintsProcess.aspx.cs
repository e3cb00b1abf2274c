/*
 * Renders the add-fingerprints process page. The PROCESS_FINGERPRINTS_ADDFINGERPRINTSPROCESS
 * template gets another template, chosen by the tempname request value, embedded in it. Page_Load
 * sets the shared page values. ProcessMain checks the session and passes it with a read-only flag,
 * the encoded legend name and current step, and the rendered sub-template. The sub-template is
 * processed separately with only the two product names set, and then the page template is
 * processed and written.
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
    public class AddFingerPrintsProcess : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SOLDERA.Web.Tool.Tools.CacheSetNull(this.Page);
                SOLDERA.Web.Templates.Template template = null;
                #region Read Template
                template = SOLDERA.Web.Templates.TemplateCenter.Instance["PROCESS_FINGERPRINTS_ADDFINGERPRINTSPROCESS"];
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
                // ThreadAbortException from the 401 redirect never reaches here, because the
                // handler above catches it first.
                SOLDERALog.SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
        }

        private void ProcessMain(SOLDERA.Web.Templates.TemplateManager templateManager)
        {
            var userSession = new SOLDERA.Web.Tool.UserSession(HttpContext.Current);
            if (!userSession.IsMatch())
            {
                // On a mismatch the redirect aborts the request before any value below is set.
                Response.Redirect("401.htm");
            }
            templateManager.SetValue("userSession", userSession);
            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");

            var legName = SOLDERA.Web.Tool.Tools.GetRequestVal<string>(this.Page, "legname");
            // Unlike legname and currstep, tempname is not encoded: it is used as a template name,
            // not written into the page.
            var tempName = SOLDERA.Web.Tool.Tools.GetRequestVal<string>(this.Page, "tempname");
            var currStep = SOLDERA.Web.Tool.Tools.GetRequestVal<string>(this.Page, "currstep");
            templateManager.SetValue("LegendName", Server.HtmlEncode(legName));
            templateManager.SetValue("CurrStep", Server.HtmlEncode(currStep));
            // The sub-template's rendered markup is inserted as it is.
            templateManager.SetValue("IncludeTemplate", GetTemplateBodyByName(tempName));
        }

        /// <summary>
        /// Renders a named template with its own manager. That manager gets only the two product
        /// names, because it cannot see the values set on the page's manager.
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
