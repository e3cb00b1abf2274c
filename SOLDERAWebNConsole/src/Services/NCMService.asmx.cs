/*
 * Offers NCM job processes as ASP.NET web methods. They list discovery tools and task extractor
 * configs, check installation, and add, update, load and delete processes through JobBLL. Add,
 * update and delete parse the JSON first because the tracking code depends on CombineTo: a
 * positive value records a data source change, and anything else records a process change. Each
 * write passes IsNormalizeReadOnly before tracking. Only GetNCMProcess and DeleteNCMProcess call
 * InvokeJsonResponse, which can replace the return with a JSONP body and end the response.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using System.Web.Script.Services;
using System.Collections.Generic;
using SOLDERA.Web.BLL;
using SOLDERA.Web.BLL.BLL;
using torsatra.Common.DTO.Jober.Config;
using SOLDERA.Web.NConsole.l18N;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.DTO.Jober;
using torsatra.Common.Const;
using System.Web.Security;
using torsatra.Common.Util;
using SOLDERA.Web.Tool;
using SOLDERALog;

namespace SOLDERA.Web.NConsole.Services
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class NCMService : WebService
    {
        /// <summary>
        /// Emits JSONP and ends the response only for a jsoncallback value that passes
        /// IsCallbackName; otherwise it leaves the normal return in place.
        /// </summary>
        private void InvokeJsonResponse(HttpContext httpContext, object serObject)
        {
            string callback = httpContext.Request["jsoncallback"];
            if (!string.IsNullOrEmpty(callback) && IsCallbackName(callback))
            {
                String data = callback + "(" + CommonUtil.JsonSerializer(serObject) + ")";
                httpContext.Response.ContentType = "application/javascript";
                httpContext.Response.Write(data);
                httpContext.Response.End();
            }
        }

        /// <summary>
        /// Matches dotted JavaScript identifiers only, for example cb or app.cb, and rejects
        /// anything with other characters.
        /// </summary>
        private static bool IsCallbackName(string callback)
        {
            return Regex.IsMatch(callback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");
        }

        /// <summary>
        /// Returns false whenever the session fails IsMatch.
        /// </summary>
        private bool IsNormalizeReadOnly()
        {
            bool isReadOnly = false;
            UserSession session = new UserSession(HttpContext.Current);
            if (session.IsMatch())
            {
                isReadOnly = session.IsNormalizeReadOnly();
            }
            return isReadOnly;
        }
        //GetITDiscoveryToolList

        [WebMethod(Description = "ITDiscoveryType")]
        public string GetITDiscoveryToolList()
        {
            // Returns the BLL's string as is, without serializing it here.
            return JobBLL.GetSCCMDiscoveryToolList();
        }

        [WebMethod(Description = "int AddNCMProcess(string jsonString)")]
        public int AddNCMProcess(string jsonString)
        {
            // -1 marks a read-only session; otherwise the BLL's result is returned.
            if (IsNormalizeReadOnly())
            {
                return -1;
            }
            NCMProcess ncmProecess = CommonUtil.JsonDeserialize<NCMProcess>(jsonString);
            // Example: CombineTo 7 records ADD_DATASOURCE, while 0 or a negative value records
            // CREATE_PROCESS.
            if (ncmProecess.CombineTo > 0)
            {
                // 请加入修改记录
                AddTracking("ADD_DATASOURCE", jsonString);
            }
            else
            {
                // 请加入修改记录
                AddTracking("CREATE_PROCESS", jsonString);
            }
            int success = JobBLL.AddNCMProcess(ncmProecess);

            return success;
        }

        [WebMethod(Description = "void UpdateNCMProcess(string jsonString)")]
        public void UpdateNCMProcess(string jsonString)
        {
            // Read-only sessions return with nothing tracked or saved.
            if (IsNormalizeReadOnly())
            {
                return;
            }
            NCMProcess ncmProecess = CommonUtil.JsonDeserialize<NCMProcess>(jsonString);
            // A positive CombineTo tags the change as data source settings; otherwise it is tagged
            // as process settings.
            if (ncmProecess.CombineTo > 0)
            {
                // 请加入修改记录
                AddTracking("UPDATE_DATASOURCE_SETTINGS", jsonString);
            }
            else
            {
                // 请加入修改记录
                AddTracking("UPDATE_PROCESS_SETTINGS", jsonString);
            }
            JobBLL.UpdateNCMProcess(ncmProecess);
        }

        [WebMethod(Description = "string GetNCMProcess()")]
        public string GetNCMProcess()
        {
            // Uses the overload without a job id. JSONP callers get this serialized text passed
            // through the serializer again.
            NCMProcess ncmProcess = JobBLL.GetNCMProcess();
            String data = CommonUtil.JsonSerializer(ncmProcess);
            InvokeJsonResponse(HttpContext.Current, data);
            return data;
        }

        [WebMethod(Description = "string GetNCMProcess()")]
        public string GetNCMProcessById(int jobId)
        {
            // Serializes the same way as GetNCMProcess, but for the given job and with no JSONP
            // branch.
            NCMProcess ncmProcess = JobBLL.GetNCMProcess(jobId);
            String data = CommonUtil.JsonSerializer(ncmProcess);
            return data;
        }


        [WebMethod(Description = "bool IsInstallNCM()")]
        public bool IsInstallNCM()
        {
            // A read-only session always reads false, so false here does not by itself show that
            // NCM is absent.
            if (IsNormalizeReadOnly())
            {
                return false;
            }
            bool flage = JobBLL.IsInstallNCM();
            return flage;
        }

        [WebMethod(Description = "Get Task config file list.")]
        public string GetTaskExtractorConfigList()
        {
            // Takes no tool name and returns the BLL's config list as JSON.
            List<NormalizeConfig> configList = JobBLL.GetNCMTaskExtractorConfigList();
            string json = CommonUtil.JsonSerializer(configList);
            return json;
        }


        //DeleteNCMProcess

        [WebMethod(Description = "DeleteNCMProcess(string jsonString)")]
        public string DeleteNCMProcess(string jsonString)
        {
            // Read-only sessions get the NoAuth text instead of the BLL's message.
            if (IsNormalizeReadOnly())
            {
                return Resource_en.NoAuth;
            }
            NCMProcess ncmProecess = CommonUtil.JsonDeserialize<NCMProcess>(jsonString);
            // Uses the same CombineTo split as add and update, recording DELETE_DATASOURCE or
            // DELETE_PROCESS.
            if (ncmProecess.CombineTo > 0)
            {
                // 请加入修改记录
                AddTracking("DELETE_DATASOURCE", jsonString);
            }
            else 
            {
                // 请加入修改记录
                AddTracking("DELETE_PROCESS", jsonString);
            }
            string message = JobBLL.DeleteNCMProcess(ncmProecess);
            InvokeJsonResponse(HttpContext.Current, message);

            return message;
        }
        #region
        /// <summary>
        /// Stores one tracking record under the session user name with the raw JSON.
        /// </summary>
        private int AddTracking(string orpType, object data)
        {
            UserSession session = new UserSession(HttpContext.Current);
            string userName = session.UserName;
            return JobBLL.AddTracking(userName, orpType, data);
        }

        #endregion private
    }
}
