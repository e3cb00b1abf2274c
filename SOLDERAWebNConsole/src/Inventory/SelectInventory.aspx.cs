/*
 * Renders the INVENTORY_SELECTINVENTORY template for a signed-in user. Page_Load seeds the shared
 * template values and calls ProcessMain. ProcessMain sends users whose session does not match to
 * 401.htm; for everyone else it adds the session and a read-only flag before the page is processed
 * and written.
 */
namespace SOLDERA.Web.NConsole.Inventory
{
    using System;
    using System.Web;
    using SOLDERA.Web.BLL.BLL;
    using SOLDERA.Web.Templates;
    using SOLDERA.Web.Tool;
    using SOLDERALog;

    public class SelectInventory : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);

                Template templateInfo = null;
                templateInfo = TemplateCenter.Instance["INVENTORY_SELECTINVENTORY"];
                TemplateManager templateManager = TemplateManager.FromString(templateInfo.FileBody);
                TemplateHelper.InvokeFun(templateManager);

                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                ProcessMain(templateManager);

                string pageHtml = templateManager.Process();
                Response.Write(pageHtml);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // normal. do nothing here
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(ex.Message);
                throw ex;
            }

        }

        /// <summary>
        /// 主体部分的处理。如果在页面中需要额外传递参数，可在 templateManager中增加相应的信息。
        /// </summary>
        private void ProcessMain(TemplateManager templateManager)
        {
            UserSession userSession = new UserSession(HttpContext.Current);
            // Redirect ends the response with ThreadAbortException. For a mismatched session the
            // lines after it do not run, and Page_Load treats the abort as normal.
            if (!userSession.IsMatch())
                Response.Redirect("401.htm");
            templateManager.SetValue("userSession", userSession);
            // The flag is handed to the template as the text "true" or "false", not as a bool.
            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");
        }

        /// <summary>
        /// Processes a named template on its own, without the shared values that Page_Load sets,
        /// and returns its HTML. Failures are logged and rethrown.
        /// </summary>
        private string GetTemplateBodyByName(string templateName)
        {
            string bodyContent = string.Empty;
            try
            {
                Template templateInfo = TemplateCenter.Instance[templateName];
                TemplateManager templateManager = TemplateManager.FromString(templateInfo.FileBody);
                bodyContent = templateManager.Process();
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
            return bodyContent;
        }
    }
}
