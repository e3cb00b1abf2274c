/*
 * Exposes data mashup job processes to browser and SOAP callers as ASP.NET web methods. The
 * methods list sources, load, create, add, update and delete processes, and read the mashup
 * configuration. Work is handed to JobBLL, and results are turned into JSON text with CommonUtil.
 * When the request carries a valid jsoncallback value, InvokeJsonResponse writes the result as a
 * JSONP script and ends the response, so that body replaces the method's normal return. Write
 * methods first ask IsNormalizeReadOnly and stop with a sentinel for read-only sessions, then log
 * a tracking record under the session user before changing anything.
 */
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
    public class DataMashUpService : WebService
    {
        /// <summary>
        /// Does nothing unless jsoncallback is present and passes IsCallbackName, and then the
        /// caller's return value is sent as usual. Otherwise the body becomes the callback name,
        /// "(", the serialized result and ")". Response.End raises ThreadAbortException, so nothing
        /// after this call in the calling method runs.
        /// </summary>
        private void InvokeJsonResponse(HttpContext httpContext, object serObject)
        {
            string callback = httpContext.Request["jsoncallback"];
            if (!string.IsNullOrEmpty(callback) && IsCallbackName(callback))
            {
                string data = callback + "(" + CommonUtil.JsonSerializer(serObject) + ")";
                httpContext.Response.ContentType = "application/javascript";
                httpContext.Response.Write(data);
                httpContext.Response.End();
            }
        }

        /// <summary>
        /// Accepts a JavaScript identifier or a dot-joined chain of them: app.load and _cb$1 pass,
        /// while cb(1) or a.b. fail. The anchors force the whole string to match, not just a
        /// prefix.
        /// </summary>
        private static bool IsCallbackName(string callback)
        {
            return Regex.IsMatch(callback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");
        }

        /// <summary>
        /// Only sessions that pass IsMatch can report read-only; any other session yields false, so
        /// the write methods go ahead for it.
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

        //GetMashupSourceList
        [WebMethod(Description = "ITDiscoveryType")]
        public string GetMashupSourceList()
        {
            // Returns plain JSON text only, with no JSONP branch.
            List<ITDiscoverySource> mashUpSourceList = JobBLL.GetMashupSourceList();

            string jsonList = CommonUtil.JsonSerializer(mashUpSourceList);
            return jsonList;
        }

        // Get DataMashup Data
        [WebMethod(Description = "GetNormalizeProcess(int jobId)")]
        public string GetDataMashupProcess(int jobId)
        {
            // Load job process config
            DataMashUpProcess dataMashupJobProcess = JobBLL.GetDataMashupProcess(jobId);
            // Load settings config
            DataMashUpProcess workingJobProcess = CommonUtil.JsonDeserialize<DataMashUpProcess>(dataMashupJobProcess.ProcessData);

            // ProcessData holds a second JSON document inside the loaded process, and the tool key
            // is read from that inner object.
            string toolkey = workingJobProcess.MashupToolKey;
            if (string.IsNullOrEmpty(toolkey) && workingJobProcess != null)
            {
                // The default key rests on an exact, case-sensitive match of DataSourceType. "ZIP"
                // and "DATABASE" get their own keys; anything else, such as "zip", falls to the
                // last branch.
                if (workingJobProcess.DataSourceType == "ZIP")
                {
                    toolkey = "Data Mashup,31";
                }
                else if (workingJobProcess.DataSourceType == "DATABASE")
                {
                    toolkey = "Data Mashup,30";
                }
                else
                {
                    toolkey = "Data Mashup,34";
                }
            }
            // Writes back either the stored key or the chosen default. Nothing here saves it to
            // the job, so the default only appears in the returned JSON.
            workingJobProcess.MashupToolKey = toolkey;

            // update job process config
            dataMashupJobProcess.ProcessData = CommonUtil.JsonSerializer(workingJobProcess);

            // The outer object is serialized after its ProcessData string was refreshed, so the
            // reply carries the inner JSON as a string field.
            string jsonProcess = CommonUtil.JsonSerializer(dataMashupJobProcess);
            InvokeJsonResponse(HttpContext.Current, jsonProcess);
            return jsonProcess;
        }

        // SaveMashupFile

        [WebMethod(Description = "SaveMashupFile")]
        public string SaveMashupFile(string filePath)
        {
            // A JSONP caller receives an empty string payload; other callers get null.
            InvokeJsonResponse(HttpContext.Current, "");
            return null;
        }

        // CreateNewMashUpProcess

        [WebMethod(Description = "DataMashUpProcess CreateNewMashUpProcess(string jobType)")]
        [ScriptMethod]
        public string CreateNewMashUpProcess(string jobType)
        {
            // A JSONP caller receives this already-serialized text passed through the serializer a
            // second time.
            string jsonString = CommonUtil.JsonSerializer(JobBLL.CreateNewMashUpProcess());
            InvokeJsonResponse(HttpContext.Current, jsonString);
            return jsonString;
        }

        [WebMethod(Description = "AddMashupProcess(string jobProcessString)")]
        public int AddMashupProcess(string jsonString)
        {
            // -1 marks a read-only session; otherwise the BLL's own result is returned.
            if (IsNormalizeReadOnly())
            {
                return -1;
            }
            // 请加入修改记录
            AddTracking("ADD_DATASOURCE", jsonString);
            // The tracking record is written before the JSON is parsed, so it exists even if
            // parsing or the add then fails.
            DataMashUpProcess mashupProcess = CommonUtil.JsonDeserialize<DataMashUpProcess>(jsonString);

            int success = JobBLL.AddMashupProcess(mashupProcess);
            InvokeJsonResponse(HttpContext.Current, success);
            
            return success;
        }

        [WebMethod(Description = "UpdateDataMashupProcess(string jsonString)")]
        public void UpdateDataMashupProcess(string jsonString)
        {
            // Read-only sessions return with no tracking and no response body.
            if (IsNormalizeReadOnly())
            {
                return;
            }
            // 请加入修改记录
            AddTracking("UPDATE_DATASOURCE_SETTINGS", jsonString);
            
            DataMashUpProcess mashupProcess = CommonUtil.JsonDeserialize<DataMashUpProcess>(jsonString);
            JobBLL.UpdateDataMashupProcess(mashupProcess);
            // JSONP callers get an empty string as a completion signal.
            InvokeJsonResponse(HttpContext.Current, "");
        }

        //DeleteMashupProcess

        [WebMethod(Description = "DeleteMashupProcess(string jsonString)")]
        public string DeleteMashupProcess(string jsonString)
        {
            if (IsNormalizeReadOnly())
            {
                // Read-only sessions get the NoAuth text instead of the BLL's delete message.
                return Resource_en.NoAuth;
            }
            // 请加入修改记录
            AddTracking("DELETE_DATASOURCE", jsonString);
            DataMashUpProcess mashupProcess = CommonUtil.JsonDeserialize<DataMashUpProcess>(jsonString);
            
            string message = JobBLL.DeleteMashupProcess(mashupProcess);
            InvokeJsonResponse(HttpContext.Current, message);
            return message;
        }

        [WebMethod(Description = "string GetMashupCfg()")]
        public string GetMashupCfg()
        {
            // Serializes the BLL configuration with no read-only check and no JSONP branch.
            string json = CommonUtil.JsonSerializer(JobBLL.GetMashupCfg());
            return json;
        }
        #region
        /// <summary>
        /// Stores one tracking entry with the session user name, the operation code and the raw
        /// data.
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
