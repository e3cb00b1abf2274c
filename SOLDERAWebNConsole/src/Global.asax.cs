/*
 * Hooks the ASP.NET application, session and request events for the console. Start-up points
 * logging at the site root, loads system configuration and templates, and then imports a
 * certificate. The first request's URL is handed once to the user-rights setup. After session
 * state is loaded, authenticated requests to .htm/.html pages and .asmx services need a matching
 * UserSession, and anonymous callers may reach the admin console service only from loopback.
 * Failures are logged and their message kept in Application["errorMsg"], which all users share;
 * sessions write LOGIN/LOGOUT tracking, and every outgoing cookie is made HttpOnly.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Net;
using System.Net.Sockets;
using SOLDERA.Web.Templates;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using torsatra.Common.Util;
using SOLDERA.Web.Tool;
using SOLDERA.Web.BLL;
using SOLDERA.Web.BLL.BLL;

namespace SOLDERA.Web.NConsole
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Session key written in Session_Start and read back by AddTracking when there is no
        /// current HttpContext.
        /// </summary>
        private const string SessionUserNameKey = "Global.UserName";

        /// <summary>
        /// Runs a setup action at most once per application domain, for the first request that gets
        /// through the lock, using double-checked locking on a static URL.
        /// </summary>
        class OnlyOneRequest
        {
            /// <summary>
            /// Empty until the first request sets it; after that the outer check lets every request
            /// skip the lock.
            /// </summary>
            static string reqUrl = null;
            static object s_lock = new object();

            public static void InitRequest(HttpContext context, Action<string> action)
            {
                if (string.IsNullOrEmpty(reqUrl))
                {
                    bool lockTaken = false;
                    try
                    {
                        System.Threading.Monitor.Enter(s_lock, ref lockTaken);
                        // Checked again under the lock because another request may have set the
                        // URL while this one was waiting.
                        if (string.IsNullOrEmpty(reqUrl))
                        {
                            // Assigned before the action runs, so an action that fails is still
                            // not retried on later requests.
                            reqUrl = HttpContext.Current.Request.Url.AbsoluteUri;
                            action(reqUrl);
                        }
                    }
                    finally
                    {
                        // lockTaken is true only if Monitor.Enter really acquired the lock, so
                        // Exit is never called for a lock this thread does not hold.
                        if (lockTaken)
                        {
                            System.Threading.Monitor.Exit(s_lock);
                        }
                    }                    
                }
            }
        }

        private void Application_Start(object sender, EventArgs e)
        {
            SOLDERALog.SOLDERALogger.InitHomePath(Server.MapPath("~/"));

            string currentPath = Server.MapPath("~/");
            // Paths are joined by plain concatenation and rely on MapPath("~/") ending in a
            // separator: a site at C:\site\ reads C:\site\App_Data\SystemConfig.config.
            SysInit.InitByTruePath(currentPath + "App_Data\\", "SystemConfig.config");
            // Loads the templates that every page's Page_Load looks up by name through
            // TemplateCenter.Instance.
            TemplateCenter.Instance.InitByTruePath(currentPath, @"App_Data\Template.config");

            SOLDERALog.SOLDERALogger.WEB.Debug("Web System start....");
            EncryptUtil.ResetConfigFips();

            // A failed certificate import does not stop start-up; the error is logged and its
            // message is kept in application state.
            try
            {
                UserRightBLL.ImportCertificate();
            }
            catch (Exception ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error(ex);
                Application["errorMsg"] = ex.Message;
            }
        }

        private void Application_End(object sender, EventArgs e)
        {
            //  Code that runs on application shutdown
        }

        private void Application_Error(object sender, EventArgs e)
        {
            // GetBaseException unwraps wrappers such as the HttpUnhandledException around a page
            // error, so the socket test sees the innermost cause.
            Exception ex = Server.GetLastError().GetBaseException();
            if (ex is SocketException)
            {
                Application["errorMsg"] = ex.Message.IndexOf("refused it 127.0.0.1:8088") > 0 ? l18N.Resource_en.NormServiceNotRunning : ex.Message;
                Application["appName"] = "Normalize System Error.";
            }
            else
            {
                Application["errorMsg"] = ex.Message;
                Application["appName"] = "Normalize System Error.";
            }
            SOLDERALog.SOLDERALogger.WEB.Error(ex);
        }

        /// <summary>
        /// Redirect by authenticated.
        /// </summary>
        private bool RedirectByAuthenticated()
        {
            #region "Read Url Path From Request."
            // CurrentExecutionFilePath excludes the query string and trailing path info, so
            // "/Jobs.asmx/GetList?x=1" still gives extension ".asmx".
            string url = Request.CurrentExecutionFilePath;
            string extension = Path.GetExtension(url);
            if (extension.Equals(".htm", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".html", StringComparison.OrdinalIgnoreCase))
            {
                string name = Path.GetFileName(url);
                name = name.Substring(0, name.Length - extension.Length);
                // Pages named only by digits skip the check: "/404.htm" gives name "404" and
                // returns false, while "/Jobs.htm" goes on to the session test. An empty name such
                // as "/.htm" also passes, because All is true on an empty sequence.
                if (name.All((i) => { return i >= '0' && i <= '9'; }))
                { 
                    return false;
                }
            }
            else if (!extension.Equals(".asmx", StringComparison.OrdinalIgnoreCase))
            {
                // Anything that is neither an .htm/.html page nor an .asmx service (.aspx pages,
                // scripts, images) is not checked here.
                return false;
            }
            #endregion

            UserSession userSession = new UserSession(HttpContext.Current);
            // Returns true only after the response has been given a 401 status or a redirect; the
            // caller then ends the request.
            if (!userSession.IsMatch())
            {
                SOLDERALog.SOLDERALogger.WEB.WarnFormat("No authorization access. User: [{0}], Request: [{1}]", userSession.UserName, Request.RawUrl);
                // A service call such as "/Jobs.asmx/GetList" or "/Jobs.asmx?wsdl" gets a bare
                // 401. A request for the plain .asmx page is redirected to the 401 page, as an
                // HTML page would be.
                if (extension.Equals(".asmx", StringComparison.OrdinalIgnoreCase)
                    && !Request.RawUrl.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
                {
                    Response.StatusCode = 401;
                    return true;
                }
                Response.Redirect("~/401.htm");
                return true;
            }

            return false;
        }
        
        private void Application_BeginRequest(object sender, EventArgs e)
        {
            // Rights are built from the first request's URL only. A WebException stores the
            // BDNAAPINotRunning resource text, and any other error stores its own message.
            OnlyOneRequest.InitRequest(HttpContext.Current, (reqUrl) =>
            {
                try
                {
                    UserRightBLL.InitUserRights(reqUrl);
                }
                catch (WebException ex)
                {
                    SOLDERALog.SOLDERALogger.WEB.Error(ex);
                    Application["errorMsg"] = l18N.Resource_en.BDNAAPINotRunning;
                }
                catch (Exception ex)
                {
                    SOLDERALog.SOLDERALogger.WEB.Error(ex);
                    Application["errorMsg"] = ex.Message;
                }
            });
        }

        private void Application_EndRequest(object sender, EventArgs e)
        {
            // Created without a context and used only for its IsHttpsInIISFirst check.
            UserSession session = new UserSession();
            #region "Set Cookie Secure|HttpOnly"
            if (Response.Cookies.Count > 0)
            {
                //each response cookies need reset, otherwise show warning: did not remove the unnecessary quotation marks
                foreach (string s in Response.Cookies.AllKeys)
                {
                    SOLDERALog.SOLDERALogger.WEB.DebugFormat("Response.Cookies: [{0}]", s);

                    // Secure is set when the request came over HTTPS or IsHttpsInIISFirst reports
                    // true. HttpOnly is set on every cookie either way.
                    if (Request.IsSecureConnection || session.IsHttpsInIISFirst())
                    {
                        Response.Cookies[s].Secure = true;
                    }

                    Response.Cookies[s].HttpOnly = true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Authenticated requests get the page and service check, before the handler runs, so a
        /// refused request does nothing. Anonymous requests are only checked for the admin console
        /// service.
        /// </summary>
        private void Application_PostAcquireRequestState(object sender, EventArgs e)
        {
            if (Request.IsAuthenticated)
            {
                if (RedirectByAuthenticated())
                {
                    // A refused service call keeps its bare 401 (no redirect to the login page).
                    Response.SuppressFormsAuthenticationRedirect = true;
                    // CompleteRequest skips the handler and jumps to EndRequest, so a refused
                    // request runs no page or service code but still gets the cookie flags.
                    CompleteRequest();
                }
            }
            else
            {
                CheckAdminConsoleServiceAuthentication();
            }
        }

        /// <summary>
        /// Checks the admin console service authentication.
        /// </summary>
        private void CheckAdminConsoleServiceAuthentication()
        {
            string url = Request.RawUrl;
            if (url.EndsWith("AdminConsoleService.asmx", StringComparison.OrdinalIgnoreCase)
                || url.EndsWith("AdminConsoleService.asmx?wsdl", StringComparison.OrdinalIgnoreCase))
            {
                string hostAddress = HttpContext.Current.Request.UserHostAddress;
                // Only the IPv4 and IPv6 loopback addresses pass; any other caller gets a 401
                // status and then a redirect to the 401 page.
                if(!hostAddress.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) 
                    && !hostAddress.Equals("::1", StringComparison.OrdinalIgnoreCase)) 
                { 
                    Response.StatusCode = 401;
                    Response.Redirect("~/401.htm");
                }
            }
        }

        private void Session_Start(object sender, EventArgs e)
        {
            try
            {
                UserSession session = new UserSession(HttpContext.Current);
                // The UTC round trip gives back local time; format "g" is the short date plus
                // short time of the server culture.
                session.LastLoginTime = DateTime.Now.ToUniversalTime().ToLocalTime().ToString("g");
                // Kept for Session_End, which has no request when the session times out.
                Session[SessionUserNameKey] = session.UserName;
                // Writes the LOGIN entry; a failure here or in UserSession sends the user to
                // error.aspx, with the message in application state.
                AddTracking("LOGIN", null);
            }
            catch(SocketException ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error("Session_Start SocketException: ", ex);
                Application["errorMsg"] = ex.Message.IndexOf("refused it 127.0.0.1:8088") > 0 ? l18N.Resource_en.NormServiceNotRunning : ex.Message; ;
                Response.Redirect("error.aspx");
            }
            catch (Exception ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error("Session_Start Exception", ex);
                Application["errorMsg"] = ex.Message;
                Response.Redirect("error.aspx");
            }
        }

        private void Session_End(object sender, EventArgs e)
        {
            try
            {
                // Counterpart of the LOGIN entry, with errors handled the same way as in
                // Session_Start.
                AddTracking("LOGOUT", null);
            }
            catch (SocketException ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error(ex);
                Application["errorMsg"] = ex.Message.IndexOf("refused it 127.0.0.1:8088") > 0 ? l18N.Resource_en.NormServiceNotRunning : ex.Message; ;
                Response.Redirect("error.aspx");
            }
            catch (Exception ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error(ex);
                Application["errorMsg"] = ex.Message;
                Response.Redirect("error.aspx");
            }
        }

        /// <summary>
        /// Returns JobBLL.AddTracking's result; both callers ignore it and pass null data.
        /// </summary>
        private int AddTracking(string orpType, object data)
        {
            // Without a request (a session that timed out) the user is the one kept at the session's start.
            string userName = HttpContext.Current != null ? new UserSession(HttpContext.Current).UserName : Convert.ToString(Session[SessionUserNameKey]);
            return JobBLL.AddTracking(userName, orpType, data);
        }
    }
}
