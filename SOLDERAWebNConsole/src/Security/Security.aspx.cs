/*
 * Renders the security page. The SECURITY_SECURITY template is placed inside the MAIN layout
 * template, filled with session, licence, update and user-right values, and written to the
 * response. Page_Load merges the two templates, sets the shared values and the ShowBlock choice,
 * then calls ProcessMain for session-dependent data before Process renders. A failed session check
 * redirects to 401.htm. The thread abort from that redirect is ignored, while other exceptions are
 * logged and rethrown.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SOLDERA.Web.Templates;
using System.Threading;
using SOLDERA.Web.BLL;
using torsatra.Common.ServiceInterfaces;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Tool;

namespace SOLDERA.Web.NConsole.Security
{
    public partial class Security : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);
                //load template.

                Template templateRoot = TemplateCenter.Instance["MAIN"];
                Template t_securityMain = TemplateCenter.Instance["SECURITY_SECURITY"];

                // The security template body replaces the #IncludeTemplate# marker in MAIN before
                // parsing. This lets one TemplateManager render the layout and the page together.
                // If MAIN has no marker, the security body is left out.
                string encodingTemplate = templateRoot.FileBody.Replace("#IncludeTemplate#", t_securityMain.FileBody);

                TemplateManager templateManager = TemplateManager.FromString(encodingTemplate);

                //get function information via reflection
                TemplateHelper.InvokeFun(templateManager);

                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());

                //Show Item:
                string showItem = Tools.GetRequestVal<string>(this.Page, "type");
                // Only an exact empty string falls back to "processes". For example, a request
                // with type=users gives "users", HTML-encoded, and a request with type empty gives
                // "processes".
                templateManager.SetValue("ShowBlock", showItem == "" ? "processes" : Server.HtmlEncode(showItem));

                //Main
                ProcessMain(templateManager);
                //Process

                string s = templateManager.Process();

                Response.Write(s);

            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
        }

        void ProcessMain(TemplateManager templateManager)
        {
            UserSession us = new UserSession(System.Web.HttpContext.Current);

            if (!us.IsMatch())
            {
                Response.Redirect("401.htm");
            }

            templateManager.SetValue("userSession", us);
            templateManager.SetValue("NormalizeReadOnly", us.IsNormalizeReadOnly() ? "true" : "false");

            // This is true only when the current identity is a FormsIdentity, for example a forms
            // login, and false for other identity types. It is lowercased to "true" or "false" for
            // the template.
            templateManager.SetValue("IsFormLogin", (System.Web.HttpContext.Current.User.Identity is FormsIdentity).ToString().ToLower());

            #region Code Segment: Data Initialization
            //Step 1. Get parameter values:
            //key
            string prdKey = JobBLL.GetUserKey();

            string prdName = JobBLL.GetCompName();

            bool isTrial = false;
            LicenseLib.LicenserHelper licensedb = new LicenseLib.LicenserHelper(prdName, prdKey);

            // An empty or null result from IsLicenseOK counts as a valid licence. The trial flag
            // is read only in that case. With any message returned, isTrial stays false.
            if (string.IsNullOrEmpty(licensedb.IsLicenseOK()))
            {
                isTrial = licensedb.IsTrialLicensed();
            }

            #region Code Segment: TPC Check
            
            //Step 1. Check the Licensee has the Technopedia Product
            if (licensedb.ProductName.IndexOf("Technopedia", StringComparison.OrdinalIgnoreCase) > -1)
            {
                // The match is a case-insensitive substring test. A product name such as "XYZ
                // technopedia suite" sets IsTPC to true.
                templateManager.SetValue("IsTPC", true);
            }
            else
            {
                templateManager.SetValue("IsTPC", false);
            }
            #endregion

            templateManager.SetValue("IsTrial", isTrial);

            //checkUpdateSet
            bool checkUpdateSetStatus = JobBLL.CheckUpdateSet();
            
            #endregion

            #region Code Segment: Data Retrieval
            // The raw key is passed to GetUserRightTotalCount. Only the copy stored for display as
            // Key is HTML-encoded.
            string key = Tools.GetRequestVal<string>(this.Page, "key");


            #endregion

            #region Code Segment: Data Assignment
            templateManager.SetValue("Key", Server.HtmlEncode(key));
            templateManager.SetValue("UserRightTotalCount", UserRightBLL.GetUserRightTotalCount(key));
            templateManager.SetValue("CheckUpdateSetStatus", checkUpdateSetStatus);
            // The year comes from the server clock at request time.
            templateManager.SetValue("CorporationYear", DateTime.Now.Year);
            #endregion
        }
    }
}
