/*
 * Renders the UPDATESET template for a signed-in user. Page_Load sets the common template values
 * and calls ProcessMain, which redirects to 401.htm when the session does not match. ProcessMain
 * then adds the session, a read-only flag, the licence's trial and Technopedia flags and the
 * current year. Finally the template is processed and written.
 */
using System;
using System.Web;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Templates;
using SOLDERA.Web.Tool;
using SOLDERALog;
using System.Threading;

namespace SOLDERA.Web.NConsole
{
    public partial class UpdateSet : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);
                Template template = null;

                template = TemplateCenter.Instance["UPDATESET"];

                TemplateManager templateManager = TemplateManager.FromString(template.FileBody);
                TemplateHelper.InvokeFun(templateManager);
                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                ProcessMain(templateManager);

                string ret = templateManager.Process();
                Response.Write(ret);                
            }
             catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(this.GetType(),ex);
                throw;
            }

          }

        private void ProcessMain(TemplateManager templateManager)
        {
            UserSession userSession = new UserSession(System.Web.HttpContext.Current);
            // Response.Redirect aborts the thread, so nothing below runs for a mismatched session.
            // Page_Load swallows the ThreadAbortException.
            if (!userSession.IsMatch())
            {
                Response.Redirect("401.htm");
            }
            templateManager.SetValue("userSession", userSession);
            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly()?"true":"false");
            
            var userKey = SOLDERA.Web.BLL.BLL.JobBLL.GetUserKey();
            var compName = JobBLL.GetCompName();
            var isTrial = false;
            var licenserHelper = new LicenseLib.LicenserHelper(compName, userKey);
            // The trial flag is read only when IsLicenseOK returns an empty string; any other
            // result leaves IsTrial false.
            if (string.IsNullOrEmpty(licenserHelper.IsLicenseOK()))
                isTrial = licenserHelper.IsTrialLicensed();
            // A case-insensitive substring match, so any product name containing Technopedia sets
            // IsTPC.
            if (licenserHelper.ProductName.IndexOf("Technopedia", StringComparison.OrdinalIgnoreCase) > -1)
            {
                templateManager.SetValue("IsTPC", true);
            }
            else
            {
                templateManager.SetValue("IsTPC", false);
            }

            templateManager.SetValue("IsTrial", isTrial ? "true" : "false");
            // Taken from server local time, not UTC.
            templateManager.SetValue("CorporationYear", DateTime.Now.Year);
        }
    }
}
