/*
 * Exposes normalize job processes as ASP.NET web methods. They cover discovery tool and task
 * config lookups, creating a blank process, and add, update, load and delete through JobBLL, plus
 * metering and migration configuration reads. Write methods check IsNormalizeReadOnly, parse the
 * JSON, then log a tracking record whose code depends on whether CombineTo is positive, before
 * calling the BLL. Most methods pass their result to InvokeJsonResponse, so a request with a valid
 * jsoncallback gets a JSONP body and an ended response instead of the normal return. GetMetering
 * and GetMigration return objects rather than text, so SOAP callers receive them as serialized
 * XML.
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
using torsatra.Common.Const;
using System.Web.Security;
using torsatra.Common.Util;
using SOLDERA.Web.Tool;
using SOLDERALog;
using System.Xml.Serialization;
using torsatra.Common.DTO.Jober;

namespace SOLDERA.Web.NConsole.Services
{
    /// <summary>
    /// The XmlInclude entries name BaseJobProcess and DataSourceMSSQL so the XML serializer
    /// recognizes those types when building this service's SOAP messages.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [XmlInclude(typeof(BaseJobProcess))]
    [XmlInclude(typeof(torsatra.Common.DTO.Jober.DataSource.DataSourceMSSQL))]
    [ScriptService]
    public class NormalizeService : WebService
    {
        /// <summary>
        /// Without a valid jsoncallback this returns at once and the normal return stands. With
        /// one, it writes the JSONP script and ends the response.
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
        /// Permits letters, digits, underscore and dollar in dot-separated segments that do not
        /// start with a digit: cb1 passes, 1cb fails.
        /// </summary>
        private static bool IsCallbackName(string callback)
        {
            return Regex.IsMatch(callback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");
        }

        /// <summary>
        /// Read-only is only reported for sessions that pass IsMatch.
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
            List<ITDiscoverySource> tasks = JobBLL.GetITDiscoveryToolList();
            string json = CommonUtil.JsonSerializer(tasks);
            return json;
        }

        [WebMethod(Description = "Get Task config file list.")]
        public string GetTaskExtractorConfigList(String discoveryToolName)
        {
            // The tool name is passed through unchanged, and JobBLL decides which configs it
            // selects.
            List<NormalizeConfig> configList = JobBLL.GetTaskExtractorConfigList(discoveryToolName);
            string json = CommonUtil.JsonSerializer(configList);
            return json;
        }

        // Create New Normalize Process
        [WebMethod(Description = "Create New Normalize Process")]
        [ScriptMethod]
        public string CreateNewNormalizeProcess()
        {
            // A JSONP caller receives this already-serialized process run through the serializer
            // again.
            string jsonString = CommonUtil.JsonSerializer(JobBLL.CreateNewNormalizeProcess());
            InvokeJsonResponse(HttpContext.Current, jsonString);
            return jsonString;
        }

        [WebMethod(Description = "AddNormalizeProcess(string jobProcessString)")]
        public int AddNormalizeProcess(string jsonString)
        {
            // Any exception is logged and rethrown with throw;, which keeps the original stack
            // trace. On the JSONP path, Response.End raises ThreadAbortException, which this catch
            // also logs.
            try
            {
                if (IsNormalizeReadOnly())
                {
                    return -1;
                }
                NormalizeProcess normProcess = CommonUtil.JsonDeserialize<NormalizeProcess>(jsonString);
                // Example: CombineTo 3 logs ADD_DATASOURCE, while 0 logs CREATE_PROCESS.
                if (normProcess.CombineTo > 0)
                {
                    AddTracking("ADD_DATASOURCE", jsonString);
                }
                else
                {
                    AddTracking("CREATE_PROCESS", jsonString);
                }
                // The -1 from the read-only check and the BLL's own value share this int return.
                int success = JobBLL.AddNormalizeProcess(normProcess);
                InvokeJsonResponse(HttpContext.Current, success);

                return success;
            } catch (Exception err) {
                SOLDERALogger.DEFAULT.Error(err);
                throw;
            }
            
        }

        [WebMethod(Description = "UpdateNormalizeProcess(string jsonString)")]
        public void UpdateNormalizeProcess(string jsonString)
        {
            // Read-only sessions return without tracking or a response body.
            if (IsNormalizeReadOnly())
            {
                return;
            }
            NormalizeProcess normProcess = CommonUtil.JsonDeserialize<NormalizeProcess>(jsonString);
            if (normProcess.CombineTo > 0)
            {
                
                AddTracking("UPDATE_DATASOURCE_SETTINGS", jsonString);
            }
            else
            {
                // 请加入修改记录
                AddTracking("UPDATE_PROCESS_SETTINGS", jsonString);
            }
            JobBLL.UpdateNormalizeProcess(normProcess);

            
            // JSONP callers get an empty string as a completion signal.
            InvokeJsonResponse(HttpContext.Current, "");
        }


        // Get NormalizeService Data
        [WebMethod(Description = "GetNormalizeProcess(int jobId)")]
        public string GetNormalizeProcess(int jobId)
        {
            NormalizeProcess normProcess = JobBLL.GetNormalizeProcess(jobId);

            string jsonProcess = CommonUtil.JsonSerializer(normProcess);

            
            InvokeJsonResponse(HttpContext.Current, jsonProcess);
            return jsonProcess;
        }

        // Get NormalizeService Data
        [WebMethod(Description = "Test GetNormalizeProcess(int jobId)")]
        public string TestGetNormalizeProcess(string json)
        {
            // Parses the posted JSON into NormalizeProcess and serializes it back without calling
            // JobBLL, so the reply shows the text the DTO produces from that input.
            NormalizeProcess normProcess = CommonUtil.JsonDeserialize<NormalizeProcess>(json);

            string jsonProcess = CommonUtil.JsonSerializer(normProcess);

            
            InvokeJsonResponse(HttpContext.Current, jsonProcess);
            return jsonProcess;
        }


        //GetMetering()
        [WebMethod(Description = "GetMetering(int meteringId)")]
        public MeteringCfg GetMetering(int meteringId)
        {
            // The object is returned as is. A JSONP caller gets it as JSON, and other callers get
            // it through the web service's own serialization.
            MeteringCfg metering = JobBLL.GetMetering(meteringId);
            InvokeJsonResponse(HttpContext.Current, metering);
            return metering;
        }

        [WebMethod(Description = "GetMetering(int meteringId)")]
        public MigrationCfg GetMigration(int migrationId)
        {
            // Reads migration configuration by id in the same way GetMetering reads metering.
            MigrationCfg migration = JobBLL.GetMigration(migrationId);
            InvokeJsonResponse(HttpContext.Current, migration);
            return migration;
        }

        //DeleteNormalizeProcess

        [WebMethod(Description = "DeleteNormalizeProcess(string jsonString)")]
        public string DeleteNormalizeProcess(string jsonString)
        {
            // Read-only sessions get the NoAuth text instead of a delete message.
            if (IsNormalizeReadOnly())
            {
                return Resource_en.NoAuth;
            }
            NormalizeProcess normProcess = CommonUtil.JsonDeserialize<NormalizeProcess>(jsonString);
            // A positive CombineTo marks the deleted item as a data source; otherwise it is
            // recorded as a whole process.
            if (normProcess.CombineTo > 0)
            {
                AddTracking("DELETE_DATASOURCE", jsonString);
            }
            else
            {
                // 请加入修改记录
                AddTracking("DELETE_PROCESS", jsonString);
            }
            string message = JobBLL.DeleteNormalizeProcess(normProcess);
            InvokeJsonResponse(HttpContext.Current, message);

            return message;
        }

        #region
        /// <summary>
        /// Writes one tracking entry with the session user name, the operation code and the raw
        /// JSON.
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
