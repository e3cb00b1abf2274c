/*
 * Signs the user out on every load. It clears and abandons the session, sends an empty session
 * cookie, removes the forms authentication ticket and redirects to the configured login page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using SOLDERA.Web.Tool;
using SOLDERA.Web.BLL.BLL;


namespace SOLDERA.Web.NConsole
{
    public class Logout : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            ProcessLogout();
        }

        #region 操作函数

        private void ProcessLogout()
        {
            Session.RemoveAll();
            Session.Abandon();
            Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
            FormsAuthentication.SignOut();
            FormsAuthentication.RedirectToLoginPage();
        }

        #endregion
        
    }
}
