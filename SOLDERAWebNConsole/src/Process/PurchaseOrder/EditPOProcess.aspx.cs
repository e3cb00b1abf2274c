/*
 * Renders the purchase-order edit-process page from the PROCESS_PURCHASE_EDITPOPROCESS template
 * for the job named in the request. After the session check, ProcessMain passes the job id, parent
 * flag, action, tab and process type to the template. It also embeds the pre-rendered HTML of five
 * step templates. GetTemplateBodyByName renders each step on its own, with just the product names,
 * before the outer template is processed.
 */
namespace SOLDERA.Web.NConsole.Process.PurchaseOrder
{
   using System;
   using System.Web;
   using SOLDERA.Web.BLL.BLL;
   using SOLDERA.Web.Templates;
   using SOLDERA.Web.Tool;
   using SOLDERALog;

   public class EditPOProcess : System.Web.UI.Page
   {
      protected void Page_Load(object sender, EventArgs e)
      {
         try
         {
            Tools.CacheSetNull(this);

            Template templateInfo = null;
            templateInfo = TemplateCenter.Instance["PROCESS_PURCHASE_EDITPOPROCESS"];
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
            SOLDERALogger.WEB.Error(this.GetType(), ex);
            throw;
         }
      }

      /// <summary>
      /// 主体部分的处理。如果在页面中需要额外传递参数，可在 templateManager中增加相应的信息。
      /// </summary>
      private void ProcessMain(TemplateManager templateManager)
      {
         UserSession userSession = new UserSession(HttpContext.Current);
         // On a session mismatch, the redirect to 401.htm aborts the request before any request
         // values are read.
         if (!userSession.IsMatch())
            Response.Redirect("401.htm");
         templateManager.SetValue("userSession", userSession);
         templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");


         // jobid stays a string and is only HTML-encoded, so whatever the caller sends is what the
         // template sees.
         string jobID = Tools.GetRequestVal<string>(this.Page, "jobid");
         templateManager.SetValue("jobId", Server.HtmlEncode(jobID));

         // isparent is read as an int and passed unencoded. How a missing or non-numeric value
         // converts depends on Tools.GetRequestVal.
         int isParent = Tools.GetRequestVal<int>(this.Page, "isparent");
         templateManager.SetValue("IsParent", isParent);

         //包含模板
         templateManager.SetValue("IncludeGeneral", GetTemplateBodyByName("PROCESS_STEP_GENERAL"));
         templateManager.SetValue("IncludeCsvFileSource", GetTemplateBodyByName("PROCESS_STEP_CSVFILESOURCE"));
         templateManager.SetValue("IncludeDataSource", GetTemplateBodyByName("PROCESS_STEP_DATASOURCE"));
         templateManager.SetValue("IncludeInventory", GetTemplateBodyByName("PROCESS_STEP_INVENTORY"));
         // Together with the lines above, this renders five step templates on every request,
         // whatever the tab value, so each step's HTML is already in the page.
         templateManager.SetValue("IncludeOutputFormat", GetTemplateBodyByName("PROCESS_STEP_OUTPUTFORMAT"));

         //modal or loadding
         string action = Tools.GetRequestVal<string>(this.Page, "action");
         templateManager.SetValue("Action", Server.HtmlEncode(action));

         //general,csvfilesource,datasource,inventory,outputformat
         string tab = Tools.GetRequestVal<string>(this.Page, "tab");
         templateManager.SetValue("Tab", Server.HtmlEncode(tab));

         //processtype
         string type = Tools.GetRequestVal<string>(this.Page, "type");
         templateManager.SetValue("type", Server.HtmlEncode(type));
      }

      /// <summary>
      /// Works the same way as the inner rendering on the add page: only the product names are set.
      /// Any failure is logged here, rethrown, and logged again by Page_Load.
      /// </summary>
      private string GetTemplateBodyByName(string templateName)
      {
         string bodyContent = string.Empty;
         try
         {
            Template templateInfo = TemplateCenter.Instance[templateName];
            TemplateManager templateManager = TemplateManager.FromString(templateInfo.FileBody);
            templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
            templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());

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
