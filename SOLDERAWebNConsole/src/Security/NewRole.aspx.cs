/*
 * Renders the SECURITY_NEWROLE template for a signed-in user. The template receives the shared
 * page values, the session, the action, matchName and userType request values, and whether the
 * site uses Windows authentication. Page_Load loads the template and sets the common values, then
 * ProcessMain adds the page-specific ones. Process runs only after both steps, so it sees every
 * value. A failed session check redirects to 401.htm. The thread abort from that redirect is
 * ignored, while any other exception is logged and rethrown.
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
    public partial class NewRole : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);
                //load template.

                Template templateRoot = TemplateCenter.Instance["SECURITY_NEWROLE"];

                TemplateManager templateManager = TemplateManager.FromString(templateRoot.FileBody);

                //get function information via reflection
                TemplateHelper.InvokeFun(templateManager);

                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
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
                // Response.Redirect throws ThreadAbortException. The reads and SetValue calls
                // below this point therefore never run for a rejected session.
                Response.Redirect("401.htm");
            }

            templateManager.SetValue("userSession", us);
            templateManager.SetValue("NormalizeReadOnly", us.IsNormalizeReadOnly() ? "true" : "false");

            #region Code Segment: Data Initialization
            //Step 1. Get parameter values:
            //  action
            string action = Tools.GetRequestVal<string>(this.Page, "action");
            //  matchName
            string matchName = Tools.GetRequestVal<string>(this.Page, "matchName");
            //  UserType
            string userType = Tools.GetRequestVal<string>(this.Page, "userType");

            #endregion

            #region Code Segment: Data Retrieval
            // This value is passed to the template as a real bool, unlike NormalizeReadOnly, which
            // is passed as a string.
            bool IsWindowsAuth = UserRightBLL.IsWindowsAuth();
            #endregion

            #region Code Segment: Data Assignment
            // The three request values are stored HTML-encoded, so characters such as < and & are
            // written as entities when the template renders them.
            templateManager.SetValue("Action", Server.HtmlEncode(action));
            templateManager.SetValue("MatchName", Server.HtmlEncode(matchName));
            templateManager.SetValue("UserType", Server.HtmlEncode(userType));

            templateManager.SetValue("IsWindowsAuth", IsWindowsAuth);

            #endregion

        }
    }
}
