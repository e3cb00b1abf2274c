/*
 * Renders the page for editing an NCM step identified by jobid. Page_Load loads the page template,
 * sets shared values and calls ProcessMain before processing and writing the output. ProcessMain
 * checks the session (redirecting to 401.htm on mismatch), sets the job id and isparent flag,
 * embeds seven pre-rendered step sections, and passes action and tab. It then runs a license check
 * that decides IsEnabledDelete. If the license check reports a problem, ProcessMain returns early,
 * and the values set after that point are absent from the page.
 */
using SOLDERALog;
using torsatra.Common.DTO.Jober.Process;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Templates;
using SOLDERA.Web.Tool;
using System;
using System.Web;
using LicenseLib;

namespace SOLDERA.Web.NConsole.Process.NCM
{
    /// <summary>
    /// 编辑NCM步骤处理步骤界面。
    /// </summary>
    public partial class EditNCMProcess : System.Web.UI.Page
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
                    TemplateCenter.Instance["PROCESS_NCM_EDITNCMPROCESS"];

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
                // Other failures are logged and rethrown.
                SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
        }

        private void ProcessMain(TemplateManager templateManager)
        {

            var userSession = new UserSession(System.Web.HttpContext.Current);
            if (!userSession.IsMatch())
            {
                Response.Redirect("401.htm");
            }

            templateManager.SetValue("userSession", userSession);
            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");

            var jobid = Tools.GetRequestVal<string>(Page, "jobid");

            templateManager.SetValue("jobId", Server.HtmlEncode(jobid));

            // isparent is passed as an int, unencoded; jobid is encoded as text.
            int isparent = Tools.GetRequestVal<int>(Page, "isparent");
            templateManager.SetValue("IsParent", isparent);

            // Seven sections are rendered in this order, each through its own manager; one failure
            // aborts the page.
            templateManager.SetValue("IncludeGeneral", GetTemplateBodyByName("PROCESS_STEP_GENERAL"));
            templateManager.SetValue("IncludeDataSource", GetTemplateBodyByName("PROCESS_STEP_DATASOURCE"));
            templateManager.SetValue("IncludeConfigMgr", GetTemplateBodyByName("PROCESS_STEP_CONFIGMGR"));
            templateManager.SetValue("IncludeInventory", GetTemplateBodyByName("PROCESS_STEP_INVENTORY"));
            templateManager.SetValue("IncludeMetering", GetTemplateBodyByName("PROCESS_STEP_METERING"));
            templateManager.SetValue("IncludeMigration", GetTemplateBodyByName("PROCESS_STEP_MIGRATION"));
            templateManager.SetValue("IncludeOutputFormat", GetTemplateBodyByName("PROCESS_STEP_OUTPUTFORMAT"));

            var action = Tools.GetRequestVal<string>(Page, "action");
            templateManager.SetValue("Action", Server.HtmlEncode(action));
            var tab = Tools.GetRequestVal<string>(Page, "tab");
            templateManager.SetValue("Tab", Server.HtmlEncode(tab));
            // The license check is built from the computer name and user key held in
            // configuration.
            string compname = ServiceLocator.Instance.ConfigurationService.GetCompName();
            string user_key = ServiceLocator.Instance.ConfigurationService.GetUserKey();
            var licenseHelper = new LicenserHelper(compname, user_key);
            // A non-empty message from IsLicenseOK means the license is not valid. The message is
            // logged and the method returns, so IsEnabledDelete and type are never set. The values
            // set above are already in the template, so the page still renders.
            if (!string.IsNullOrEmpty(licenseHelper.IsLicenseOK()))
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Error(licenseHelper.IsLicenseOK());
                return;
            }
            // Delete is disabled when the license covers only NCM and enabled otherwise. This flag
            // is passed as a bool, while NormalizeReadOnly is passed as the string "true" or
            // "false".
            bool isOnlyContainsNCM = licenseHelper.IsOnlyContainsNCM();
            if (isOnlyContainsNCM)
            {
                templateManager.SetValue("IsEnabledDelete", false);
            }
            else
            {
                templateManager.SetValue("IsEnabledDelete", true);
            }
            
            // type is read only on the valid-license path and is HTML-encoded like the other
            // request values.
            var type = Tools.GetRequestVal<string>(Page, "type");
            templateManager.SetValue("type", Server.HtmlEncode(type));

        }

        /// <summary>
        /// Renders one step template with the product names and returns its text; failures are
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
