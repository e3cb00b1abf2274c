/*
 * Renders the PROCESS_SELECTPROCESS template for a signed-in user and writes the result to the
 * response. Page_Load loads the template and sets the shared values: the page object, web address
 * and product names. ProcessMain then checks the session and adds the session values. Any
 * exception other than the redirect's thread abort is logged and rethrown.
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
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Tool;

namespace SOLDERA.Web.NConsole.Process
{
    public partial class SelectProcess : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);
                //load template.

                Template templateRoot = null;

                templateRoot = TemplateCenter.Instance["PROCESS_SELECTPROCESS"];

                TemplateManager tm = TemplateManager.FromString(templateRoot.FileBody);
                TemplateHelper.InvokeFun(tm);

                tm.SetValue("curPageObj", this);
                tm.SetValue("webaddress", WebAddress.Instance);
                tm.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                tm.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                //Main
                ProcessMain(tm);
                //Process

                string s = tm.Process();

                Response.Write(s);
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                // A bare throw follows the logging so the error still reaches ASP.NET with its
                // stack trace unchanged.
                SOLDERALog.SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
        }

        void ProcessMain(TemplateManager templateManager)
        {
            UserSession us = new UserSession(System.Web.HttpContext.Current);

            if (!us.IsMatch())
            {
                // The redirect throws ThreadAbortException, which skips rendering. Page_Load's
                // first catch handles it, so a rejected session is not logged as an error.
                Response.Redirect("401.htm");
            }

            templateManager.SetValue("userSession", us);
            templateManager.SetValue("NormalizeReadOnly", us.IsNormalizeReadOnly() ? "true" : "false");
        }

        /// <summary>
        /// Processes a named template on its own, with no InvokeFun call and no page or session
        /// values. Placeholders that rely on those values get nothing from this method. Failures
        /// are logged here and rethrown to the caller.
        /// </summary>
        private string GetTemplateBodyByName(string templateName)
        {
            string templateBody = string.Empty;
            try
            {
                Template templateRoot = TemplateCenter.Instance[templateName];
                TemplateManager templateManager = TemplateManager.FromString(templateRoot.FileBody);
                templateBody = templateManager.Process();                
            }
            catch (Exception ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
            return templateBody;
        }
    }
}
