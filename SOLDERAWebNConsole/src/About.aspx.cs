using System;

using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Tool;
using SOLDERA.Web.Templates;

namespace SOLDERA.Web.NConsole
{
    public class About : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);
                Template template = null;
                template = TemplateCenter.Instance["ABOUT"];
                TemplateManager templateManager = TemplateManager.FromString(template.FileBody);
                TemplateHelper.InvokeFun(templateManager);
                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                // ProcessMain has to run before Process() so that the curVersion value exists when
                // the template is rendered.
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
            string curVersion = string.Format("Technopedia Version: {0} <br />SOLDERA Data Platform Version: {1} <br />Copyright 2001-{2} SOLDERA Corporation", 
                JobBLL.GetTechnopediaVersion(),
                JobBLL.GetNormalizeVersion(),               
                DateTime.Now.Year);
            templateManager.SetValue("curVersion", curVersion);
        }
    }
}
