/*
 * Renders the preferences page in three steps: it inserts the PREFERENCES template into the MAIN
 * template, fills the result with product, license, request and session values, and writes the
 * processed text to the response. Page_Load builds the merged template and sets the general
 * values, then ProcessMain adds the license and user values before processing. A failed license
 * check sets three feature flags to false and skips every later value. An unmatched session
 * redirects to 401.htm.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SOLDERA.Web.Templates;
using SOLDERA.Web.Tool;
using SOLDERA.Web.BLL;
using SOLDERA.Web.BLL.BLL;
using SOLDERALog;

namespace SOLDERA.Web.NConsole.Settings
{
    public class Preferences : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {

                Tools.CacheSetNull(this);
                Template temp = null;

                temp = TemplateCenter.Instance["MAIN"];
                Template t2 =
                TemplateCenter.Instance["PREFERENCES"];

                // Every #IncludeTemplate# placeholder in the MAIN body is replaced by the
                // PREFERENCES body before parsing, so both parts share one set of values.
                string temp1 = temp.FileBody.Replace("#IncludeTemplate#", t2.FileBody);
                TemplateManager templateManager = TemplateManager.FromString(temp1);

                TemplateHelper.InvokeFun(templateManager);

                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                string showBlockType = Tools.GetRequestVal<string>(Page, "type");
                // An empty type parameter falls back to the processes block.
                templateManager.SetValue("ShowBlock", showBlockType == "" ? "processes" : showBlockType);
                // Must run before Process, because it sets the license and session values the
                // template reads.
                ProcessMain(templateManager);

                string result = templateManager.Process();
                Response.Write(result);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (System.Exception ex)
            {
                // The empty catch above absorbs the ThreadAbortException raised when
                // Response.Redirect ends the request. Any other exception is logged against this
                // page type and rethrown.
                SOLDERALogger.DEFAULT.Error(this.GetType(), ex);

                throw;
            }
        }
        private void ProcessMain(TemplateManager templateManager)
        {
            string compName = JobBLL.GetCompName();
            string userKey = JobBLL.GetUserKey();

            LicenseLib.LicenserHelper helper = new LicenseLib.LicenserHelper(compName, userKey);
            // A non-empty string from IsLicenseOK is the failure message. It is logged, the
            // feature flags are forced off, and the method returns before the Action, Tab,
            // session, trial and update values are set.
            if (!string.IsNullOrEmpty(helper.IsLicenseOK()))
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Error(helper.IsLicenseOK());
                templateManager.SetValue("IsContainsSOLDERAAnalyze", false);
                templateManager.SetValue("IsContainsUserConsole", false);
                templateManager.SetValue("IsVisibleSSRS", false);
                return;
            }
            templateManager.SetValue("IsContainsSOLDERAAnalyze", helper.IsContainBI());
            templateManager.SetValue("IsContainsUserConsole", helper.IsContainUserConsole());
            templateManager.SetValue("IsVisibleSSRS", helper.IsConstrinSSRS());

            string action = Tools.GetRequestVal<string>(Page, "action");
            // Action and Tab come from the request and are HTML-encoded before the template sees
            // them.
            templateManager.SetValue("Action", Server.HtmlEncode(action));
            string tab = Tools.GetRequestVal<string>(Page, "tab");
            templateManager.SetValue("Tab", Server.HtmlEncode(tab));
            UserSession userSession = new UserSession(System.Web.HttpContext.Current);
            if (!userSession.IsMatch())
            {
                // Response.Redirect ends the request with a ThreadAbortException, which Page_Load
                // catches, so nothing below runs for an unmatched session.
                Response.Redirect("401.htm");
            }
            templateManager.SetValue("userSession", userSession);

            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");
            // Set to the lowercase text true or false, depending on whether the current identity
            // comes from forms authentication.
            templateManager.SetValue("IsFormLogin", (User.Identity is System.Web.Security.FormsIdentity).ToString().ToLower());
            // isTrial stays false unless the license check reports no error message.
            bool isTrial = false;
            //1.check the trial expired or not
            if (string.IsNullOrEmpty(helper.IsLicenseOK()))
            {
                isTrial = helper.IsTrialLicensed();
            }
            //2.support the top trial
            if (helper.ProductName.IndexOf("Technopedia", StringComparison.OrdinalIgnoreCase) > -1)
            {
                // IsTPC is true when the license product name contains the literal tested above,
                // compared without regard to case.
                templateManager.SetValue("IsTPC", true);
            }
            else
            {
                templateManager.SetValue("IsTPC", false);
            }
            
            templateManager.SetValue("IsTrial", isTrial);

            //check update          
            bool statusUpdateSet= JobBLL.CheckUpdateSet();
            templateManager.SetValue("CheckUpdateSetStatus", statusUpdateSet);
            // CorporationYear receives the server's current calendar year.
            templateManager.SetValue("CorporationYear",DateTime.Now.Year);
        }
    }
}
