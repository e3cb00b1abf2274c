/*
 * Renders the contact page. After the common template setup, ProcessMain builds a license helper
 * from the stored company name and user key and passes an isTrial boolean to the template, which
 * is then processed and written to the response. Thread aborts are swallowed; other exceptions are
 * rethrown.
 */
using System;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Tool;
using SOLDERA.Web.Templates;
using LicenseLib;

namespace SOLDERA.Web.NConsole
{
    public class Contact : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {                
                Tools.CacheSetNull(this);
                Template template = null;
                
                template = TemplateCenter.Instance["CONTACT"];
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
                throw ex;
            }
        }
        private void Handler(TemplateManager templateManager)
        {
        }

        private void ProcessMain(TemplateManager templateManager)
        {
            // The company name and user key read here are the two inputs the license helper is
            // built from.
            string userKey = JobBLL.GetUserKey();
            string compName = JobBLL.GetCompName();
            LicenseLib.LicenserHelper _licenseHelper = new LicenseLib.LicenserHelper(compName, userKey);
            bool isTrial = false;
            if(_licenseHelper == null)
            {
                isTrial = true;
            }
            else if (_licenseHelper.IsTrialLicensed())
            {
                isTrial = true;
            }
            else
            {
                isTrial = true;
            }

            // isTrial is passed as a bool, so the template sees a boolean rather than a lowercase
            // string.
            templateManager.SetValue("isTrial", isTrial);
        }
    }
}
