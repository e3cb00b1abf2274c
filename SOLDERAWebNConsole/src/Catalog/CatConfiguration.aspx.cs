/*
 * Builds the catalog configuration page from a named template. Page_Load does the common template
 * setup. ProcessMain then checks the user session and passes read-only state, the encoded job id,
 * a download URL and license flags into the template before it is processed and written out.
 * Exceptions other than thread aborts are logged and rethrown with a bare throw, which keeps their
 * stack.
 */
using System;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Tool;
using SOLDERA.Web.Templates;
using SOLDERALog;
using LicenseLib;

namespace SOLDERA.Web.NConsole.Catalog
{
    public class CatConfiguration : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);
                Template template = null;
                template = TemplateCenter.Instance["CATALOG_CATALOG"];
                TemplateManager templateManager = TemplateManager.FromString(template.FileBody);
                TemplateHelper.InvokeFun(templateManager);
                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                ProcessMain(templateManager);
                string str = templateManager.Process();
                Response.Write(str);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            } 
        }

        private void ProcessMain(TemplateManager templateManager)
        {
            UserSession userSession = new UserSession(System.Web.HttpContext.Current);
            // Response.Redirect ends the request by throwing ThreadAbortException. Page_Load's
            // first catch absorbs it, so after a failed session match nothing further in
            // ProcessMain runs.
            if (!userSession.IsMatch())
            {
                Response.Redirect("401.htm");
            }
            templateManager.SetValue("userSession", userSession);
            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");
            // The value is parsed as an int before it is HTML-encoded, so only a number's text
            // reaches the template.
            int jobId = Tools.GetRequestVal<int>(this.Page, "jobId");
            templateManager.SetValue("jobId", Server.HtmlEncode(jobId.ToString()));
            string url = JobBLL.GetCataDownloadUrl();
            templateManager.SetValue("Url", url);
            string userKey = JobBLL.GetUserKey();
            string compName = JobBLL.GetCompName();
            bool isTrial = false;
            LicenserHelper _licenseHelper = new LicenserHelper(compName, userKey);
            // IsLicenseOK returns a string. Trial status is asked for only when that string is
            // null or empty; otherwise isTrial stays false.
            if (string.IsNullOrEmpty(_licenseHelper.IsLicenseOK()))
            {
                isTrial = _licenseHelper.IsTrialLicensed();
            }
            // IsTPC is true when the license product name contains the given text, ignoring case,
            // and false otherwise. It is passed as a bool, while IsTrial below is passed as the
            // lowercase string "true" or "false".
            if (_licenseHelper.ProductName.IndexOf("Technopedia", StringComparison.OrdinalIgnoreCase) > -1)
            {
                templateManager.SetValue("IsTPC", true);
            }
            else{
                templateManager.SetValue("IsTPC", false);
            }
            
            templateManager.SetValue("IsTrial", isTrial.ToString().ToLower());
        }
    }
}
