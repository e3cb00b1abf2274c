/*
 * Exposes purchase-order process operations as web methods that hand the work to JobBLL and return
 * JSON text. The read methods call JobBLL and serialize the result. The add, update and delete
 * methods each run in three steps: they check the caller's session for read-only mode, write a
 * tracking record through JobBLL.AddTracking, and then make the change. Several methods also pass
 * their result to InvokeJsonResponse. When the request carries a valid jsoncallback name, that
 * method writes a JSONP body and ends the response, so the method's normal return value is never
 * sent.
 */
using System.Web;
using System.Web.Services;
using System.ComponentModel;
using SOLDERA.Web.BLL;
using SOLDERA.Web.BLL.BLL;
using torsatra.Common.Util;
using torsatra.Common.DTO.Jober.Process;
using SOLDERA.Web.Tool;
using System.Web.Script.Services;
using System.Text.RegularExpressions;

namespace SOLDERA.Web.NConsole.Services
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class POService : System.Web.Services.WebService
    {
        /// <summary>
        /// Acts only when jsoncallback is a dotted chain of JavaScript identifiers, such as cb or
        /// app.handlers.done. A missing or non-matching value leaves the response untouched, so the
        /// web method's own return is sent. Response.End stops the request here, which ASP.NET does
        /// by raising a ThreadAbortException.
        /// </summary>
        private void InvokeJsonResponse(HttpContext httpContext, object serObject)
        {
            string jsonpcb = httpContext.Request["jsoncallback"];
            if (!string.IsNullOrEmpty(jsonpcb) && Regex.IsMatch(jsonpcb, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$"))
            {
                string jsonp = jsonpcb + "(" + CommonUtil.JsonSerializer(serObject) + ")";
                httpContext.Response.ContentType = "application/javascript";
                httpContext.Response.Write(jsonp);
                httpContext.Response.End();
            }
        }

        /// <summary>
        /// True only when the session matches a user and that user is read-only; an unmatched
        /// session yields false and so does not block changes.
        /// </summary>
        private bool IsNormalizeReadOnly()
        {
            var r = false;
            UserSession userSession = new UserSession(HttpContext.Current);
            if (userSession.IsMatch())
            {
                r = userSession.IsNormalizeReadOnly();
            }

            return r;
        }

        [WebMethod(Description = "ITDiscoveryType")]
        public string GetPOSourceList()
        {
            var driveSourceList = JobBLL.GetPOSourceList();
            return CommonUtil.JsonSerializer(driveSourceList);
        }

          [WebMethod(Description = "string GetPOTableCfg()")]
          public string GetPOTableCfg()
          {
              return CommonUtil.JsonSerializer(JobBLL.GetPOCfg());
          }

        [WebMethod(Description = "string GetPOProcess(int jobId)")]
        public string GetPOProcess(int jobId)
        {
            var purchaseOrderProcess = JobBLL.GetPOProcess(jobId);
            var r = CommonUtil.JsonSerializer(purchaseOrderProcess);
            InvokeJsonResponse(System.Web.HttpContext.Current, r);
            return r;
        }

        [WebMethod(Description = "string CreateNewPOProcess(string jobType)")]
        [ScriptMethod]
        public string CreateNewPOProcess(string jobType)
        {
            var r = CommonUtil.JsonSerializer(JobBLL.CreateNewPOProcess());
            InvokeJsonResponse(System.Web.HttpContext.Current, r);
            return r;
        }


        [WebMethod(Description = "AddPOProcess(string jsonString)")]
        public int AddPOProcess(string jsonString)
        {
            // Read-only users get -1 in place of a new id, and no tracking record or insert takes
            // place.
            if (IsNormalizeReadOnly()) { return -1; }

            var objUserStore = CommonUtil.JsonDeserialize<POProcess>(jsonString);
            // A positive CombineTo selects the data-source tracking label; zero or a negative
            // value is tracked as a new process. The tracking entry is written before the insert,
            // so it exists even if JobBLL.AddPOProcess throws.
            if (objUserStore.CombineTo > 0)
            {
                AddTracking("ADD_DATASOURCE", jsonString);
            }
            else
            {
                AddTracking("CREATE_PROCESS", jsonString);
            }
            int id = JobBLL.AddPOProcess(objUserStore);
            return id;
        }

        [WebMethod(Description = "UpdatePurchaseOrderProcess(string jsonString)")]
        public void UpdatePOProcess(string jsonString)
        {
            if (IsNormalizeReadOnly()) { return; }

            var objUserStore = CommonUtil.JsonDeserialize<POProcess>(jsonString);
            if (objUserStore.CombineTo > 0)
            {
                AddTracking("UPDATE_DATASOURCE_SETTINGS", jsonString);
            }
            else
            {
                AddTracking("UPDATE_PROCESS_SETTINGS", jsonString);
            }
            JobBLL.UpdatePOProcess(objUserStore);
            // JSONP callers receive a serialized empty string, because the method itself returns
            // nothing.
            InvokeJsonResponse(System.Web.HttpContext.Current, "");
        }

        [WebMethod(Description = "DeletePurchaseOrderProcess(string jsonString)")]
        public string DeletePOProcess(string jsonString)
        {
            // Read-only callers receive the localized no-authorization text in place of the delete
            // result.
            if (IsNormalizeReadOnly()) { return l18N.Resource_en.NoAuth; }

            var objUserStore = CommonUtil.JsonDeserialize<POProcess>(jsonString);
            if (objUserStore.CombineTo > 0)
            {
                AddTracking("DELETE_DATASOURCE", jsonString);
            }
            else
            {
                AddTracking("DELETE_PROCESS", jsonString);
            }
            var s = JobBLL.DeletePOProcess(objUserStore);
            InvokeJsonResponse(System.Web.HttpContext.Current, s);
            return s;
        }

        /// <summary>
        /// Records the operation under the session's user name; the data is passed as given, which
        /// in this class is the raw JSON request text.
        /// </summary>
        private int AddTracking(string orpType, object data)
        {
            UserSession userSession = new UserSession(HttpContext.Current);
            return JobBLL.AddTracking(userSession.UserName, orpType, data);
        }
    }
}
