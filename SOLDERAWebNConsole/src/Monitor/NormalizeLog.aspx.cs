/*
 * Renders the normalize-log monitor page by splicing the MONITOR_NORMALIZE_LOG template into the
 * MAIN master template. Page_Load builds one template manager, sets the shared page values and the
 * block to show, and calls ProcessMain. ProcessMain adds the job id, activity row count, session,
 * login kind and licence flags, and then the merged template is processed and written. A session
 * that does not match is redirected to 401.htm; that redirect aborts the thread, and Page_Load
 * catches the abort and ignores it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using torsatra.Common.DTO.Jober;

namespace SOLDERA.Web.NConsole.Monitor
{
    public class NormalizeLog : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SOLDERA.Web.Tool.Tools.CacheSetNull(this.Page);
                SOLDERA.Web.Templates.Template template = null;
                #region Read Template
                template = SOLDERA.Web.Templates.TemplateCenter.Instance["MAIN"];
                SOLDERA.Web.Templates.Template T = SOLDERA.Web.Templates.TemplateCenter.Instance["MONITOR_NORMALIZE_LOG"];
                // The inner body is inserted as text at the #IncludeTemplate# marker before
                // parsing, so both parts are processed as one template that shares the same
                // values.
                string masterPageTemplate = template.FileBody.Replace("#IncludeTemplate#", T.FileBody);
                #endregion
                SOLDERA.Web.Templates.TemplateManager templateManager = SOLDERA.Web.Templates.TemplateManager.FromString(masterPageTemplate);
                SOLDERA.Web.Templates.TemplateHelper.InvokeFun(templateManager);

                #region Public Page Object
                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", SOLDERA.Web.Tool.WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", SOLDERA.Web.BLL.BLL.JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", SOLDERA.Web.BLL.BLL.JobBLL.GetAnalyzeProductName());
                #endregion

                string show = SOLDERA.Web.Tool.Tools.GetRequestVal<string>(this.Page, "type");
                // An empty type value selects the "processes" block; any other value is
                // HTML-encoded before it reaches the template.
                templateManager.SetValue("ShowBlock", show == "" ? "processes" : Server.HtmlEncode(show));

                ProcessMain(templateManager);

                string htm = templateManager.Process();
                Response.Write(htm);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Other errors are logged by message only and rethrown into the ASP.NET pipeline,
                // where Application_Error records them.
                SOLDERALog.SOLDERALogger.WEB.Error(ex.Message);
                throw ex;
            }
        }

        private void ProcessMain(SOLDERA.Web.Templates.TemplateManager templateManager)
        {
            var jobId = SOLDERA.Web.Tool.Tools.GetRequestVal<string>(this.Page, "jobid");
            templateManager.SetValue("jobId", Server.HtmlEncode(jobId));

            torsatra.Common.Model.DataItem norm = SOLDERA.Web.BLL.BLL.JobBLL.GetConsoleNormConfig();
            // Number of activity rows the page shows, read from the console normalize
            // configuration.
            int activityDisplayRow = norm.GetValByKey<int>("ACTIVITY_DISPLAY_ROW");
            templateManager.SetValue("DisplayRow", activityDisplayRow);

            var userSession = new SOLDERA.Web.Tool.UserSession(HttpContext.Current);
            if (!userSession.IsMatch())
            {
                Response.Redirect("401.htm");
            }
            templateManager.SetValue("userSession", userSession);
            // Sent as the text "true" or "false"; it is true only when the user signed in through
            // forms authentication.
            templateManager.SetValue("IsFormLogin", (HttpContext.Current.User.Identity is System.Web.Security.FormsIdentity).ToString().ToLower());


            string UserKey = SOLDERA.Web.BLL.BLL.JobBLL.GetUserKey();
            string CompName = SOLDERA.Web.BLL.BLL.JobBLL.GetCompName();
            bool limit_trial = false;
            LicenseLib.LicenserHelper lice = new LicenseLib.LicenserHelper(CompName, UserKey);
            // An empty result from IsLicenseOK counts as a valid licence, and only then is the
            // trial flag read; otherwise IsTrial stays false.
            if (string.IsNullOrEmpty(lice.IsLicenseOK()))
            {
                limit_trial = lice.IsTrialLicensed();
            }
            // The product-name test ignores letter case and matches anywhere in the name.
            if (lice.ProductName.IndexOf("Technopedia", StringComparison.OrdinalIgnoreCase) > -1)
            {
                templateManager.SetValue("IsTPC", true);
            }
            else
            {
                templateManager.SetValue("IsTPC", false);
            }

            templateManager.SetValue("IsTrial", limit_trial);
            bool status = SOLDERA.Web.BLL.BLL.JobBLL.CheckUpdateSet();
            templateManager.SetValue("CheckUpdateSetStatus", status);
            templateManager.SetValue("CorporationYear", DateTime.Now.Year);

        }
    }
}
