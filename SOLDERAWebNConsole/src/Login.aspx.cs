/*
 * Serves the LOGIN template page and handles its form post. Page_Load fills the common template
 * values (page object, web address, product names). A GET renders the form with an empty error
 * message, and any other request type goes to ProcessLogin. ProcessLogin decodes the posted
 * password and checks the credentials through UserRightBLL's LDAP lookup. It then either
 * re-renders the form with an error or stores groups and a last-active time in UserSession and
 * issues the forms-authentication redirect. Socket and other failures are logged, put in
 * application state and redirected to error.aspx.
 */
using SOLDERA.Web.Templates;
using SOLDERA.Web.Tool;
using SOLDERALog;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Web.Security;
using SOLDERA.Web.BLL.BLL;
using torsatra.Common.Util;
using System.Web;
using System.Globalization;

namespace SOLDERA.Web.NConsole
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect ends the request by aborting the thread, so ThreadAbortException
            // is swallowed below. Every other exception is logged and rethrown.
            try
            {
                Tools.CacheSetNull(this);
                Template template = null;
                
                template = TemplateCenter.Instance["LOGIN"];
                
                TemplateManager templateManager = TemplateManager.FromString(template.FileBody);
                TemplateHelper.InvokeFun(templateManager);
                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                

                // Any request type other than GET is treated as a login attempt, not only POST.
                if (Request.RequestType == "GET")
                {
                    ProcessMain(templateManager);
                    string ret = templateManager.Process();
                    Response.Write(ret);
                }
                else
                {
                    ProcessLogin(templateManager);
                }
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

          templateManager.SetValue("errorMsg","");        
        }

        private void ProcessLogin(TemplateManager templateManager)
        {
            try
            {
                
                string loginUser = Tools.GetRequestVal<string>(Page, "username");
                string pwd = Tools.GetRequestVal<string>(Page, "password");
                // The password is decoded before the empty check below, so that check applies to
                // the decoded value.
                pwd = EncryptUtil.SafeDecode(pwd);
                
                if ((!string.IsNullOrEmpty(loginUser)) && (!string.IsNullOrEmpty(pwd)))
                {
                        //login from ldap user            
                        
                        int LDAPErr = UserRightBLL.IsExistLDAPUser(loginUser, pwd);
                        // A result of 1 re-renders the form with LoginErr and 0 signs the user in.
                        // For any other value this branch writes nothing.
                        if (LDAPErr == 1)
                        {
                           
                            templateManager.SetValue("errorMsg",l18N.Resource_en.LoginErr);
                            string ret = templateManager.Process();
                            Response.Write(ret);

                        }
                        else if (LDAPErr == 0)
                        {
                            UserSession userSession = new UserSession(System.Web.HttpContext.Current);
                            // The user's LDAP groups are kept in the session as JSON text.
                            userSession.Groups = CommonUtil.JsonSerializer(UserRightBLL.GetLDAPGroupForUser(loginUser));
                            SOLDERALogger.DEFAULT.DebugFormat("Init for LastActiveTime firsttime={0},{1}", DateTime.UtcNow,DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss",DateTimeFormatInfo.InvariantInfo));
                            // Stored as UTC in the fixed invariant pattern yyyy-MM-dd HH:mm:ss, so
                            // the text does not depend on the server culture.
                            userSession.LastActiveTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss",DateTimeFormatInfo.InvariantInfo);
                            Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));
                            // Issues a non-persistent forms-authentication cookie (false) and
                            // redirects to the return URL or the default page.
                            FormsAuthentication.RedirectFromLoginPage(loginUser, false);
                        }
                }
                else
                {

                    templateManager.SetValue("errorMsg",l18N.Resource_en.LoginErr);
                    string ret = templateManager.Process();
                    Response.Write(ret);
                }
                
            }
            catch (SocketException ex)
            {
                SOLDERALogger.WEB.Error(ex);

    
                // errorMsg goes into application state, which every session shares. A socket
                // message containing the refused-connection text for port 8088 is replaced by the
                // NormServiceNotRunning resource. Any other message is HTML-encoded first.
                Application["errorMsg"] = ex.Message.IndexOf("refused it 127.0.0.1:8088") > 0 ? l18N.Resource_en.NormServiceNotRunning : Server.HtmlEncode(ex.Message);
                Response.Redirect("error.aspx");
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(ex);

    
                Application["errorMsg"] = Server.HtmlEncode(ex.Message);
                Response.Redirect("error.aspx");
            }
        }
    }
}
