/*
 * Serves the console entry page for GET requests. It reads the console configuration and, only
 * when its BANNER_STATUS value is 1, renders the BANNER template and writes the HTML; every other
 * case redirects to Admin.aspx. Rendering loads a template by key, seeds the page object, web
 * address and product names, calls ProcessMain, then processes the template.
 */
namespace SOLDERA.Web.NConsole
{
   using System;
   using System.Web;
   using System.Web.UI;
   using SOLDERA.Web.BLL.BLL;
   using SOLDERA.Web.Templates;
   using SOLDERA.Web.Tool;
   using SOLDERALog;

   public class Default : System.Web.UI.Page
   {
      protected void Page_Load(object sender, EventArgs e)
      {
         try
         {
            // Non-GET requests, such as a postback, skip the banner check and go straight to the
            // redirect below.
            if (Request.RequestType == "GET")
            {
               torsatra.Common.Model.DataItem retConsoleNormConfig = JobBLL.GetConsoleNormConfig();
               int BANNER_STATUS = retConsoleNormConfig.GetValByKey<int>("BANNER_STATUS");
               // Any value other than 1, including 0, sends the user to Admin.aspx.
               if (BANNER_STATUS == 1)
               {
                  Tools.CacheSetNull(this);

                  Template templateInfo = null;
                  templateInfo = TemplateCenter.Instance["BANNER"];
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
               else
               {
                  // Redirect ends the response by raising ThreadAbortException, which the empty
                  // catch below swallows so it is not logged as an error.
                  Response.Redirect("Admin.aspx");
               }
            }
            else
            {
               Response.Redirect("Admin.aspx");
            }

         }
         catch (System.Threading.ThreadAbortException)
         {
            // normal. do nothing here
         }
         catch (Exception ex)
         {
            // Errors other than the redirect abort are logged with the page type and rethrown, so
            // the normal ASP.NET error handling still runs.
            SOLDERALogger.WEB.Error(this.GetType(), ex);
            throw;
         }

      }

      /// <summary>
      /// 主体部分的处理。如果在页面中需要额外传递参数，可在 templateManager中增加相应的信息。
      /// </summary>
      private void ProcessMain(TemplateManager templateManager)
      {
      }
   }
}
