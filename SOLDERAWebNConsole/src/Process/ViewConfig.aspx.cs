/*
 * Shows the content of one configuration file, named by the filename request parameter, in the
 * PROCESS_VIEW_CFG template. When no name is given, the content is empty.
 */
namespace SOLDERA.Web.NConsole.Process
{
    using System;
    using System.Web;
    using SOLDERA.Web.BLL.BLL;
    using SOLDERA.Web.Templates;
    using SOLDERA.Web.Tool;
    using SOLDERALog;
    using System.IO;

    public class ViewConfig : System.Web.UI.Page
    {
       protected void Page_Load(object sender, EventArgs e)
       {
          try
          {
             Tools.CacheSetNull(this);

             Template templateInfo = null;
             templateInfo = TemplateCenter.Instance["PROCESS_VIEW_CFG"];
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
             // Apart from the thread abort raised by a redirect, errors are logged with the page
             // type and rethrown.
             SOLDERALogger.WEB.Error(this.GetType(), ex);
             throw;
          }

       }

       /// <summary>
       /// 主体部分的处理。如果在页面中需要额外传递参数，可在 templateManager中增加相应的信息。
       /// </summary>
       private void ProcessMain(TemplateManager templateManager)
       {
          string filename = Tools.GetRequestVal<string>(this.Page, "filename");
          string configContent = string.Empty;
          // A null or empty filename skips the lookup, and the template gets an empty string.
          if (!string.IsNullOrEmpty(filename))
          {
             // Path.GetFileName drops any directory part, so only the final name is passed on: for
             // ..\cfg\job1.xml the lookup receives job1.xml.
             configContent = JobBLL.GetConfigContent(Path.GetFileName(filename));
          }
          else
          {
             configContent = "";
          }
          templateManager.SetValue("ConfigContent", configContent);
       }


    }
}
