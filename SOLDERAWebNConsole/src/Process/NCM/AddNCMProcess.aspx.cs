/*
 * Renders the page for adding an NCM step. Page_Load loads the fixed page template, sets shared
 * values and calls ProcessMain before processing and writing the output. ProcessMain checks the
 * session (redirecting to 401.htm on mismatch). It then passes the encoded legend name and current
 * step. It embeds the step template named by tempname, rendered by GetTemplateBodyByName, and adds
 * the encoded action and tab values. The embedded body is rendered by its own manager, so it sees
 * only the two product names.
 */
using SOLDERALog;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Templates;
using SOLDERA.Web.Tool;
using System;
using System.Web;

namespace SOLDERA.Web.NConsole.Process.NCM
{
    /// <summary>
    /// 添加NCM处理步骤界面。
    /// </summary>
    public partial class AddNCMProcess : System.Web.UI.Page
    {
        /// <summary>
        /// 页面初始化处理函数
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件对象</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);
                Template template = null;
                template =
                    TemplateCenter.Instance["PROCESS_NCM_ADDNCMROCESS"];

                var templateManager =
                    TemplateManager.FromString(template.FileBody);

                TemplateHelper.InvokeFun(templateManager);

                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                ProcessMain(templateManager);
                string content = templateManager.Process();
                Response.Write(content);
            }
            catch (System.Threading.ThreadAbortException)
            { }
            catch (Exception ex)
            {
                // Other failures are logged with this page's type and rethrown.
                SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }

        }

        private void ProcessMain(TemplateManager templateManager)
        {
            var userSession = new UserSession(System.Web.HttpContext.Current);
            if (!userSession.IsMatch())
            {
                // Redirect ends the request here, so no values below are set for a mismatched
                // session.
                Response.Redirect("401.htm");
            }

            templateManager.SetValue("userSession", userSession);
            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");

            var legname = Tools.GetRequestVal<string>(Page, "legname");
            var tempname = Tools.GetRequestVal<string>(Page, "tempname");
            var currstep = Tools.GetRequestVal<string>(Page, "currstep");

            templateManager.SetValue("LegendName", Server.HtmlEncode(legname));
            templateManager.SetValue("CurrStep", Server.HtmlEncode(currstep));

            // tempname comes straight from the query and selects which step template is embedded;
            // an unknown name makes GetTemplateBodyByName throw and the page fail.
            templateManager.SetValue("IncludeTemplate", GetTemplateBodyByName(tempname));

            // action and tab are read after the step body is rendered and are encoded like the
            // other request values.
            var action = Tools.GetRequestVal<string>(Page, "action");
            templateManager.SetValue("Action", Server.HtmlEncode(action));
            var tab = Tools.GetRequestVal<string>(Page, "tab");
            templateManager.SetValue("Tab", Server.HtmlEncode(tab));
        }

        /// <summary>
        /// Renders one named template with the product names and returns the text; failures are
        /// logged and rethrown.
        /// </summary>
        private string GetTemplateBodyByName(string templateName)
        {
            string result = string.Empty;
            try
            {

                Template templateStep = TemplateCenter.Instance[templateName];
                TemplateManager managerStep = TemplateManager.FromString(templateStep.FileBody);
                managerStep.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                managerStep.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                result = managerStep.Process();
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
            return result;
        }

    }
}
