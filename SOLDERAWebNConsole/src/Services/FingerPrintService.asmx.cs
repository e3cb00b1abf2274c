/*
 * Serves fingerprint discovery job processes through ASP.NET web methods. These cover listing
 * discovery tools, contacting a configuration manager server, managing MOF classes, preparing
 * download files, and creating, loading, updating, deleting and syncing processes. Raw JSON goes
 * to FingerPrintBLL for server-side work and to JobBLL for stored process records. DeleteMOF
 * chains into DeleteFingerPrintProcess, and SyncFingerPrint feeds the BLL's reply into a process
 * update. Write methods share one order: IsNormalizeReadOnly first, then a tracking record under
 * the session user, then the change. Some replies switch to JSONP through InvokeJsonResponse when
 * a valid jsoncallback is sent.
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
using System.IO;
using LitJson;
using SOLDERALog;

namespace SOLDERA.Web.NConsole.Services
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class FingerPrintService : WebService
    {
        /// <summary>
        /// With a valid jsoncallback, writes callback(serialized result) as application/javascript
        /// and ends the response. Otherwise it returns and leaves the normal return value in place.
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
        /// Allows only identifiers and dot-joined identifiers such as ns.cb, so values carrying
        /// parentheses, spaces or semicolons are rejected.
        /// </summary>
        private static bool IsCallbackName(string callback)
        {
            return Regex.IsMatch(callback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");
        }

        /// <summary>
        /// False unless the session passes IsMatch and itself reports read-only.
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
            List<ITDiscoverySource> fingerprintsSource = JobBLL.GetFingerprintsSourceList();
            // Find picks the first source whose short name is exactly CM12. Its Enable flag is
            // then reduced to plain true or false, and only a value equal to true stays true.
            ITDiscoverySource embedCm = fingerprintsSource.Find(i => i.DisplayShortName == "CM12");

            // Fix issue, should be boolean type.
            embedCm.Enable = embedCm.Enable == true ? true : false;

            string jsonList = CommonUtil.JsonSerializer(fingerprintsSource);
            return jsonList;
        }

        //ConnectConfigMgrServer

        [WebMethod(Description = "string ConnectConfigMgrServer(string configMgrServer)")]
        public string ConnectConfigMgrServer(String jsonString)
        {
            // Forwards the raw JSON unchanged and returns the BLL's reply as is, with no read-only
            // check and no tracking.
            return FingerPrintBLL.ConnectConfigMgrServer(jsonString);
        }

        [WebMethod(Description = "string UpdateMOFClass(string mofClass)")]
        public bool UpdateMOFClass(string jsonString)
        {
            // Read-only sessions get false. Otherwise two tracking records are written, one for
            // the MOF change and one for data source settings, before the MOF update runs.
            if (IsNormalizeReadOnly())
            {
                return false;
            }
            // 请加入修改记录
            AddTracking("UPDATE_FP_MOF", jsonString);
            AddTracking("UPDATE_DATASOURCE_SETTINGS", jsonString);
            return FingerPrintBLL.UpdateMOF(jsonString);
        }

        // Create New FingerPrints Process
        [WebMethod(Description = "Create New Normalize Process")]
        [ScriptMethod]
        public string CreateNewFingerPrintsProcess()
        {
            // A JSONP caller receives this already-serialized text passed through the serializer a
            // second time.
            string jsonString = CommonUtil.JsonSerializer(JobBLL.CreateNewFingerPrintProcess());
            InvokeJsonResponse(HttpContext.Current, jsonString);
            return jsonString;
        }

        //AddFingerPrintProcess

        [WebMethod(Description = "AddFingerPrintProcess(string jsonString)")]
        public int AddFingerPrintProcess(string jsonString)
        {
            if (IsNormalizeReadOnly())
            {
                return -1;
            }
            // Parsing happens before tracking here, so malformed JSON fails before any
            // CREATE_PROCESS record is written; -1 marks a read-only session.
            FingerPrintProcess fingerPrint = CommonUtil.JsonDeserialize<FingerPrintProcess>(jsonString);
            // 请加入修改记录
            AddTracking("CREATE_PROCESS", jsonString);
            
            int success = JobBLL.AddFingerPrintProcess(fingerPrint);
            InvokeJsonResponse(HttpContext.Current, success);
            
            return success;
        }
        //GetFingerPrintProcess

        [WebMethod(Description = "GetFingerPrintProcess(int jobId)")]
        public string GetFingerPrintProcess(int jobId)
        {
            // No JSONP branch: the plain JSON return is always what the caller gets.
            FingerPrintProcess fingerPrint = JobBLL.GetFingerPrintProcess(jobId);
            string jsonString = CommonUtil.JsonSerializer(fingerPrint);

            return jsonString;
        }

        //DeleteFingerPrintProcess

        [WebMethod(Description = "DeleteFingerPrintProcess(string jsonString)")]
        public string DeleteFingerPrintProcess(string jsonString)
        {
            // Removal runs in two steps. FingerPrintBLL handles the raw JSON first, then JobBLL
            // deletes the stored process, and JobBLL's message is returned.
            if (IsNormalizeReadOnly())
            {
                return Resource_en.NoAuth;
            }

            // 请加入修改记录
            AddTracking("DELETE_PROCESS", jsonString);
            FingerPrintBLL.DeleteFingerPrintProcess(jsonString);
            FingerPrintProcess fingerPrint = CommonUtil.JsonDeserialize<FingerPrintProcess>(jsonString);
            string message = JobBLL.DeleteFingerPrintProcess(fingerPrint);

            return message;
        }

        [WebMethod(Description = "DeleteMOF(string jsonString)")]
        public string DeleteMOF(string jsonString)
        {
            if (IsNormalizeReadOnly())
            {
                return Resource_en.NoAuth;
            }
            // 请加入修改记录
            AddTracking("DELETE_FP_MOF", jsonString);
            // Only a successful MOF removal continues into DeleteFingerPrintProcess, which checks
            // read-only again and adds a DELETE_PROCESS record. A failed removal returns an empty
            // string.
            if (FingerPrintBLL.DeleteMOF(jsonString))
                return DeleteFingerPrintProcess(jsonString);

            return "";
        }


        [WebMethod(Description = "string GetLocationInfo()")]
        public string GetLocationInfo(string jsonString)
        {
            // This method writes as well as reads: it updates the fingerprint configuration and
            // copies the package into the site, so it shares the read-only gate.
            if (IsNormalizeReadOnly())
            {
                return Resource_en.NoAuth;
            }
            // Server.MapPath turns the virtual ~/FingerPrint/ folder into the physical directory
            // that receives the copied package.
            string baseDirectory = Server.MapPath("~/FingerPrint/");
            FingerPrintBLL.UpdateFingerprintConfiguration(jsonString);
            FingerPrintBLL.CopyPackageToWebServer(jsonString, baseDirectory);

            // Builds a four-property JSON object by hand with LitJson. Both download paths are the
            // folder name FingerPrint, matching the copy target above.
            StringWriter stringWriter = new StringWriter();
            JsonWriter writer = new JsonWriter(stringWriter);

            writer.WriteObjectStart();
            writer.WritePropertyName("ENGINE_DOWNLOAD_PATH");
            writer.Write("FingerPrint");
            writer.WritePropertyName("ENGINE_FILE_NAME");
            // Path.GetFileName keeps only the text after the last directory separator, so the
            // client sees bare file names and no server directories.
            writer.Write(Path.GetFileName(ConstMgr.FingerPrint.FILEPATH_EXE));
            writer.WritePropertyName("CFGFILE_DOWNLOAD_PATH");
            writer.Write("FingerPrint");
            writer.WritePropertyName("CFGFILE_FILE_NAME");
            writer.Write(Path.GetFileName(ConstMgr.FingerPrint.FILEPATH_CONF));
            writer.WriteObjectEnd();
            stringWriter.Flush();
            string jsonText = stringWriter.GetStringBuilder().ToString();

            return jsonText;
        }

        //UpdateFingerPrintProcess

        [WebMethod(Description = "void UpdateFingerPrintsProcess(string jsonString)")]
        public void UpdateFingerPrintProcess(string jsonString)
        {
            // Read-only sessions return silently, with no tracking and no response body.
            if (IsNormalizeReadOnly())
            {
                return;
            }
            // 请加入修改记录
            AddTracking("UPDATE_DATASOURCE_SETTINGS", jsonString);
            FingerPrintProcess fingerPrint = CommonUtil.JsonDeserialize<FingerPrintProcess>(jsonString);
            JobBLL.UpdateFingerPrintProcess(fingerPrint);
            InvokeJsonResponse(HttpContext.Current, "");
        }

        [WebMethod(Description = "void SyncFingerPrint(string jsonString)")]
        public void SyncFingerPrint(string jsonString)
        {
            if (IsNormalizeReadOnly())
            {
                return;
            }
            // 请加入修改记录
            AddTracking("START_PROCESS", jsonString);
            // The BLL's returned JSON replaces the input, and that returned text is what gets
            // parsed and stored.
            jsonString = FingerPrintBLL.SyncFingerPrint(jsonString);
            // Update the last execution time.
            FingerPrintProcess fingerPrint = CommonUtil.JsonDeserialize<FingerPrintProcess>(jsonString);
            JobBLL.UpdateFingerPrintProcess(fingerPrint);
        }

        #region 
        /// <summary>
        /// Writes one tracking entry tagged with the session user name and the given operation
        /// code.
        /// </summary>
        private int AddTracking(string orpType, string data)
        {
            UserSession session = new UserSession(HttpContext.Current);
            string userName = session.UserName;
            return JobBLL.AddTracking(userName, orpType, data);
        }

    #endregion private

    }
}
