/*
 * Exposes the console's server-side operations as ASMX web methods callable from browser script:
 * reading job, process, license and reporting settings, saving configuration, testing database,
 * proxy and API connections, starting or cancelling processes, and handling catalog and
 * unmatched-data files. Most methods are thin wrappers. They turn JSON string arguments into
 * objects with CommonUtil.JsonDeserialize, call a static JobBLL or LicenseBLL method, and
 * serialize the result back to a string. Many methods that change state first check
 * IsNormalizeReadOnly and return early with a sentinel such as Resource_en.NoAuth, -1, 0, false or
 * nothing. They then write an audit entry through AddTracking under the session's user name, and
 * only after that call the business layer. Several read methods also call InvokeJsonResponse; when
 * the request carries a valid jsoncallback parameter, it writes a JSONP body and ends the
 * response, so the normal return value is sent only when no callback is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using SOLDERA.Web.Tool;
using System.IO;
using SOLDERA.Web.BLL.BLL;
using System.Data;
using torsatra.Common.DTO.Jober.Config;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using torsatra.Common.Util;
using System.Web.Security;
using torsatra.Common.Const;
using torsatra.Common.Model;
using torsatra.Common.DTO;
using torsatra.Common.DTO.Jober.UI;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.DTO.Jober.Normalize;
using System.Web.Services.Protocols;
using System.Web.Script.Serialization;
using torsatra.Common.Exceptions;
using SOLDERALog;
using SOLDERA.Web.NConsole.l18N;
using torsatra.Common.DTO.Jober.Schedule;
using torsatra.Common.DTO.Jober.Flow;
using torsatra.Common.Configuration;
using System.Web.SessionState;

namespace SOLDERA.Web.NConsole.Services {
    /// <summary>
    /// ScriptService lets browser script call these methods with JSON bodies. XmlInclude registers
    /// DataSourceMSSQL and BaseJobProcess with the XML serializer, so values of those types can be
    /// written where a less specific type is declared.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]

    [XmlInclude(typeof(DataSourceMSSQL))]
    [XmlInclude(typeof(BaseJobProcess))]
    
    public class CommonService : System.Web.Services.WebService {

        /// <summary>
        /// Writes a JSONP reply for script callers by wrapping the serialized object in the
        /// requested callback name. For example, jsoncallback=app.onLoad with a result of true
        /// gives app.onLoad(...) around the serialized true. Response.End then stops the request,
        /// so the calling web method's own return value is never written. Without a usable callback
        /// nothing is written here, and the caller returns normally.
        /// </summary>
        private void InvokeJsonResponse(HttpContext httpContext, Object serObject) {
            string jsoncallback = httpContext.Request["jsoncallback"];
            // The pattern accepts only a JavaScript-style identifier or a dotted chain of them,
            // such as cb or app.handlers.done. Names like cb() or a..b fail the match, and the
            // reply falls back to the ordinary return path.
            if (!string.IsNullOrEmpty(jsoncallback) && Regex.IsMatch(jsoncallback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$")) {
                string jsonSring = jsoncallback + "(" + CommonUtil.JsonSerializer(serObject) + ")";
                httpContext.Response.Write(jsonSring);
                httpContext.Response.End();
            }
        }

        /// <summary>
        /// Reports true only when the session matches the current request and its user is flagged
        /// read-only. When IsMatch fails, the result stays false, so the early-return guards in the
        /// web methods below do not trigger for that request.
        /// </summary>
        private bool IsNormalizeReadOnly() {
            bool isReadOnly = false;
            UserSession session = new UserSession(HttpContext.Current);
            if (session.IsMatch()) {
                isReadOnly = session.IsNormalizeReadOnly();
            }
            return isReadOnly;
        }

        #region About Normlize Pages
        
        /// <summary>
        /// Looks up the constant items stored under asKey in the job-process constant manager and
        /// returns them, or emits them as JSONP when a callback is present.
        /// </summary>
        [WebMethod(Description = "return const item list.")]
        public DataItem GetJobProcessConstItems(string asKey) {
            DataItem dataItems = ConstMgr.JobProcess.Instance.GetConstKeyByAsKey(asKey);
            InvokeJsonResponse(HttpContext.Current, dataItems);
            return dataItems;
        }

        /// <summary>
        /// LicenseBLL.GetProcessType is called twice, once for the JSONP reply and once for the
        /// return value, so the business layer is queried on each use.
        /// </summary>
        [WebMethod(Description = "Key=[ConstMgr.JobProcess.AS_JOB_TYPE],Value=[bool]")]
        public DataItem GetProcessType() {
            InvokeJsonResponse(HttpContext.Current, LicenseBLL.GetProcessType());
            return LicenseBLL.GetProcessType();
        }

        /// <summary>
        /// Returns the job's combine list already serialized as JSON by the business layer.
        /// FindCombineList below returns the typed list for the same job instead.
        /// </summary>
        [WebMethod(Description = "List<JobCombine> FindJobCombineList(int jobId)")]
        public string FindJsonCombineList(int jobId) {
            string jsonVal = JobBLL.FindJsonJobCombineList(jobId);
            InvokeJsonResponse(HttpContext.Current, jsonVal);
            return jsonVal;
        }

        /// <summary>
        /// Same lookup as FindJsonCombineList, but returns List&lt;JobCombine&gt;, which the web
        /// service layer serializes itself when no jsoncallback is present.
        /// </summary>
        [WebMethod(Description = "List<JobCombine> FindJobCombineList(int jobId)")]
        public List<JobCombine> FindCombineList(int jobId) {
            List<JobCombine> list = JobBLL.FindJobCombineList(jobId);
            InvokeJsonResponse(HttpContext.Current, list);
            return list;
        }

        /// <summary>
        /// Builds a month and week description from the posted schedule object. There is no JSONP
        /// path, so the string always goes back through the normal response.
        /// </summary>
        [WebMethod(Description = "List<JobCombine> GetMonthAndWeekDescription(int jobId)")]
        public string GetMonthAndWeekDescription(NormalizeSchedule normSchedule) {
            return JobBLL.GetMonthAndWeekDescription(normSchedule);
        }

        /// <summary>
        /// Parameterless call to the business layer's combine-list JSON, returned as is or wrapped
        /// for JSONP.
        /// </summary>
        [WebMethod(Description = "string FindJobCombineJsonList")]
        public string FindJobCombineJosnList() {
            string json = JobBLL.FindJsonJobCombineList();
            InvokeJsonResponse(HttpContext.Current, json);
            return json;
        }
        /// <summary>
        /// Returns the combine names for the given job as a JSON string from the business layer.
        /// </summary>
        [WebMethod(Description = "string FindJobCombineNameJsonList( int jobId)")]
        public string FindJobCombineNameJsonList(int jobId) {
            string json = JobBLL.FindJobCombineNameJsonList(jobId);
            InvokeJsonResponse(HttpContext.Current, json);
            return json;
        }

        /// <summary>
        /// jobType is passed along with jobId so the business layer can select which combined-job
        /// item to return.
        /// </summary>
        [WebMethod(Description = "DataItem GetCombineJobItem(int jobId)")]
        public DataItem GetCombineJobItem(int jobId, string jobType) {
            DataItem item = JobBLL.GetCombineJobItem(jobId, jobType);
            InvokeJsonResponse(HttpContext.Current, item);
            return item;
        }

        /// <summary>
        /// Read-only users get a silent no-op. The audit entry is written before the update, so the
        /// tracking log holds the request even if the business call then throws. A JSONP caller
        /// receives an empty-string acknowledgment.
        /// </summary>
        [WebMethod(Description = "void UpdateCombineIndex(string jsonCombineList,int activateDeduping,string dedupingKey)")]
        public void UpdateCombineIndexAndDeduping(string jsonCombineList, int jobId, int activateDeduping, string dedupingKey) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            AddTracking("SET_PROCESS_PRIORITIES", string.Format("Processid:{0},ActivateDeduping:{1},DedupingKey:{2},JsonCombineList:{3}", jobId, activateDeduping, dedupingKey, jsonCombineList));
            JobBLL.UpdateCombineIndexAndDeduping(jsonCombineList, jobId, activateDeduping, dedupingKey);
            InvokeJsonResponse(HttpContext.Current, "");
        }

        /// <summary>
        /// Returns the job's deduping settings as JSON text produced by the business layer.
        /// </summary>
        [WebMethod(Description = "string FindDeduping(int jobId)")]
        public string FindJsonDeduping(int jobId) {
            string json = JobBLL.FindJsonDeduping(jobId);
            InvokeJsonResponse(HttpContext.Current, json);
            return json;
        }


        /// <summary>
        /// JSONP callers receive the task list object, while normal callers receive the same list
        /// serialized to a string here.
        /// </summary>
        [WebMethod(Description = "string FindJobSuccTaskList()")]
        public string FindJobSuccTaskList() {
            List<JobTask> jobTasks = JobBLL.FindJobSuccTaskList();
            InvokeJsonResponse(HttpContext.Current, jobTasks);
            return CommonUtil.JsonSerializer(jobTasks);
        }

        /// <summary>
        /// Errors are logged and their message is returned in place of the database type. The
        /// client therefore always receives a string and must tell a message from a type by its
        /// content.
        /// </summary>
        [WebMethod(Description = "GetDatabaseTypeFromConfigFile")]
        public string GetDatabaseTypeFromConfigFile(string configDataSource) {
            try {
                return JobBLL.GetDatabaseTypeFromConfigFile(configDataSource);
            } catch (Exception ex) {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Same catch, log and return-message handling as GetDatabaseTypeFromConfigFile.
        /// </summary>
        [WebMethod(Description = "TestConfigFile")]
        public string TestConfigFile(string configDataSource) {
            try {
                return JobBLL.TestConfigFile(configDataSource);
            } catch (Exception ex) {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// The data source arrives as JSON and is handed to the business layer still as text. Any
        /// failure comes back as the exception message after logging.
        /// </summary>
        [WebMethod(Description = "TestConnection")]
        public string TestDBConnection(string jsonBaseDataSource) {
            try {
                return JobBLL.TestDBConnection(jsonBaseDataSource);
            } catch (Exception ex) {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Parses the JSON into DataSourceMSSQL before testing. There is no catch here, so
        /// deserialization or connection exceptions reach the caller as a service error.
        /// </summary>
        [WebMethod(Description = "string TestNCNConnection()")]
        public string TestNCMConnection(string jsonMssql) {
            DataSourceMSSQL mssql = CommonUtil.JsonDeserialize<DataSourceMSSQL>(jsonMssql);
            return JobBLL.TestNCMConnection(mssql);
        }

        /// <summary>
        /// For an existing folder, returns the GetDiskSpace figure divided by 1024*1024 with
        /// integer truncation; for example, 5,368,709,120 becomes "5120". A missing folder gives an
        /// empty string rather than "0", so callers can tell the two cases apart.
        /// </summary>
        [WebMethod(Description = "IfExistsFolderAtServer")]
        public string IfExistsFolderAtServer(string folderPath) {
            bool value = JobBLL.IfExistsFolderAtServer(folderPath);
            if (value) {
                long size = JobBLL.GetDiskSpace(folderPath);
                return (size / (1024 * 1024)).ToString();
            } else {
                return "";
            }
        }

        /// <summary>
        /// Returns the business layer's existence flag for the path, or writes it as JSONP when a
        /// callback is present.
        /// </summary>
        [WebMethod(Description = "IfExistsFileAtServer")]
        public bool IfExistsFileAtServer(string filePath) {
            bool flag = JobBLL.IfExistsFileAtServer(filePath);
            InvokeJsonResponse(HttpContext.Current, flag);
            return flag;
        }


        /// <summary>
        /// Direct pass-through of the business layer's check on the given server path.
        /// </summary>
        [WebMethod(Description = "bool CheckServerPath(string filePath)")]
        public bool CheckServerPath(string filePath) {
            return JobBLL.CheckServerPath(filePath);
        }

        /// <summary>
        /// The user name and password are forwarded as given, and the business layer's status
        /// string is returned unchanged.
        /// </summary>
        [WebMethod(Description = "string TrySharedPath(string filePath, string userName, string userPwd)")]
        public string TrySharedPath(string filePath, string userName, string userPwd) {
            return JobBLL.TrySharedPath(filePath, userName, userPwd);
        }

        /// <summary>
        /// Folder counterpart of TrySharedPath, with the same argument forwarding and string
        /// result.
        /// </summary>
        [WebMethod(Description = "string TrySharedFolder(string folderPath, string userName, string userPwd)")]
        public string TrySharedFolder(string folderPath, string userName, string userPwd) {
            return JobBLL.TrySharedFolder(folderPath, userName, userPwd);
        }


        /// <summary>
        /// Read-only users receive the NoAuth resource text. The client path is reduced to its file
        /// name inside App_Data/Upload before use. The file is deleted once SaveExtractorConfig
        /// returns; if that call throws, both the delete and the JSONP reply are skipped.
        /// </summary>
        [WebMethod(Description = "Save Config File")]
        public string SaveExtractorConfig(int jobId, string filePath) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            // Only the uploaded file of that name is read and then deleted.
            filePath = Path.Combine(Server.MapPath("~/App_Data/Upload"), Path.GetFileName(filePath.Replace('\\', '/')));
            // For example, a posted value of C:\temp\ext.cfg now names ext.cfg under the
            // application's App_Data/Upload folder, because backslashes become slashes before
            // GetFileName takes the last segment.
            string flag = JobBLL.SaveExtractorConfig(jobId, filePath);
            File.Delete(filePath);
            InvokeJsonResponse(HttpContext.Current, flag);
            return flag;
        }
        /// <summary>
        /// Same guard and reply flow as SaveExtractorConfig, but filePath is passed on unchanged
        /// and no file is removed here.
        /// </summary>
        [WebMethod(Description = "Save Task Zip File")]
        public string UpdateNormlizeTaskZip(int jobId, string filePath) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            string flag = JobBLL.UpdateNormlizeTaskZip(jobId, filePath);
            InvokeJsonResponse(HttpContext.Current, flag);
            return flag;
        }
        /// <summary>
        /// Mashup counterpart of UpdateNormlizeTaskZip, with the same read-only guard and JSONP
        /// handling.
        /// </summary>
        [WebMethod(Description = "Save Task Zip File")]
        public string UpdateMashupTaskZip(int jobId, string filePath) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            string flag = JobBLL.UpdateMashupTaskZip(jobId, filePath);
            InvokeJsonResponse(HttpContext.Current, flag);
            return flag;
        }
        /// <summary>
        /// The table configuration comes from the mashup JSON. Its CsvName is then overwritten with
        /// filePath, so verification uses the file named by the call rather than any name inside
        /// the JSON. The path is logged at debug level first.
        /// </summary>
        [WebMethod(Description = "VerifyMashupCsv Task Zip File")]
        public string VerifyMashupCsv(int jobId, string filePath, string mashup) {
            TableCfg tableCfg = CommonUtil.JsonDeserialize<TableCfg>(mashup);
            tableCfg.CsvName = filePath;
            SOLDERALogger.DEFAULT.Debug(string.Format("filepath=[{0}]", filePath));
            return JobBLL.VerifyMashupCsv(jobId, tableCfg);
        }

        /// <summary>
        /// Maps an object id to a blank template and returns it as JSON. An id not listed in the
        /// switch leaves obj null, and that null is what gets serialized.
        /// </summary>
        [WebMethod(Description = "GetEmtpyJsonString")]
        public string GetEmtpyJsonString(string objId) {
            object obj = null;
            switch (objId) {
                case "NORMALIZE_PROCESS":
                    // CreateNewNormalizeProcess asks JobBLL for a new process id, so each request
                    // for this template draws a fresh id. It also calls InvokeJsonResponse itself,
                    // so a JSONP caller gets its reply there and the later reply after the switch
                    // is not reached.
                    obj = CreateNewNormalizeProcess();
                    break;
                case "NORMALIZE_SCHEDULE":
                    obj = NormalizeSchedule.CreateEmpty();
                    break;
                case "DATASOURCE_MsSqlServer":
                    obj = DataSourceMSSQL.CreateEmpty();
                    break;
                case "DATASOURCE_MySQL":
                    obj = DataSourceMySQL.CreateEmpty();
                    break;
                case "DATASOURCE_Oracle":
                    obj = DataSourceOracle.CreateEmpty();
                    break;
                case "DATASOURCE_DB2":
                    obj = DataSourceDB2.CreateEmpty();
                    break;
                case "DATASOURCE_Postgres":
                    obj = DataSourcePostgress.CreateEmpty();
                    break;
                case "DATASOURCE_Sybase":
                    obj = DataSourceSyBase.CreateEmpty();
                    break;
                case "MeteringCfg":
                    obj = MeteringCfg.CreateEmpty();
                    break;
                // The XSF and Casper API templates preset Rules to the text of RulesOptions.Both.
                // The ILMT and generic API templates keep whatever their CreateEmpty sets.
                case "DATASOURCE_XSF":
                    XSFFileSource xsf = XSFFileSource.CreateEmpty();
                    xsf.Rules = RulesOptions.Both.ToString();
                    obj = xsf;
                    break;
                case "DATASOURCE_CASPERAPI":
                    APISourceCasper casper = APISourceCasper.CreateEmpty();
                    casper.Rules = RulesOptions.Both.ToString();
                    obj = casper;
                    break;
                case "DATASOURCE_ILMTAPI":
                    APISourceILMT ilmt = APISourceILMT.CreateEmpty();
                    obj = ilmt;
                    break;
                case "DATASOURCE_API":
                    DataSourceAPI dataSourceAPI = DataSourceAPI.CreateEmpty();
                    obj = dataSourceAPI;
                    break;
            }
            InvokeJsonResponse(HttpContext.Current, obj);
            return CommonUtil.JsonSerializer(obj);
        }

        /// <summary>
        /// Fills a new normalize process with starting values: the name "Normalize", CombineTo 0,
        /// an empty combine list and empty strings, an empty SQL Server data source, and empty
        /// inventory, metering, migration and output settings.
        /// </summary>
        private NormalizeProcess CreateNewNormalizeProcess() {
            NormalizeProcess normProcess = new NormalizeProcess();
            normProcess.JobId = JobBLL.GetNewProcessId();
            normProcess.JobName = "Normalize";
            normProcess.CombineTo = 0;
            normProcess.CombineDedupingKey = "";
            normProcess.CombineList = new List<JobCombine>();

            normProcess.DiscoveryToolKey = "";
            normProcess.DiscoveryConfig = "";
            normProcess.DataSource = DataSourceMSSQL.CreateEmpty();
            normProcess.ExtractorConfFilePath = "";
            normProcess.Inventory = InventoryCfg.CreateEmpty();
            normProcess.Metering = MeteringCfg.CreateEmpty();
            normProcess.Migration = MigrationCfg.CreateEmpty();
            normProcess.OutputFormat = OutputFormatCfg.CreateEmpty();
            InvokeJsonResponse(HttpContext.Current, normProcess);
            return normProcess;
        }

        /// <summary>
        /// Records the given operation type against the current session's user name and returns the
        /// business layer's int result.
        /// </summary>
        [WebMethod(Description = "int AddOperatingrTrack(string userName,string orpType)")]
        public int AddOperatingrTrack(string orpType) {
            UserSession session = new UserSession(HttpContext.Current);
            return JobBLL.AddOperatingrTrack(session.UserName, orpType);
        }


        /// <summary>
        /// Returns -1 for read-only users. Each start is logged with the time, job id and client
        /// address. Job id 1 is audited as START_SYNC and any other id as START_PROCESS, before
        /// AddRunProcessIMD is called and its result returned.
        /// </summary>
        [WebMethod(Description = "int AddRunProcessIMD")]
        public int AddRunProcessIMD(int jobId) {
            if (IsNormalizeReadOnly()) {
                return -1;
            }
            SOLDERALogger.DEFAULT.InfoFormat("Run process starttime: {0}, JobID: {1}, IP Address: {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), jobId, HttpContext.Current.Request.UserHostAddress);
            if (jobId == 1) {
                AddTracking("START_SYNC", null);
            } else {
                AddTracking("START_PROCESS", null);
            }
            return JobBLL.AddRunProcessIMD(jobId);
        }

        /// <summary>
        /// A result of 1 means the cancel call returned without error. A result of 0 covers both a
        /// read-only user and any exception, which is logged. Job id 1 is audited as CANCEL_SYNC
        /// and other ids as CANCEL_PROCESS.
        /// </summary>
        [WebMethod(Description = "int CancelProcessIMD")]
        public int CancelProcessIMD(int jobId) {
            if (IsNormalizeReadOnly()) {
                return 0;
            }
            try {
                SOLDERALogger.DEFAULT.InfoFormat("Cancel process starttime: {0}, JobId: {1}, IP Address: {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), jobId, HttpContext.Current.Request.UserHostAddress);
                if (jobId == 1) {
                    AddTracking("CANCEL_SYNC", null);
                } else {
                    AddTracking("CANCEL_PROCESS", null);
                }
                JobBLL.CancelProcessIMD(jobId);
            } catch (Exception ex) {
                SOLDERALogger.WEB.Error(ex);
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Returns -1 for read-only users. Otherwise it logs, audits OFFLINE_SYNC, and hands the
        /// job to AddSynOfflineJob, the same call ExcuteUpdateAction makes without logging or
        /// auditing.
        /// </summary>
        [WebMethod(Description = "int ManualSychronize")]
        public int ManualSychronize(int jobId) {
            if (IsNormalizeReadOnly()) {
                return -1;
            }
            SOLDERALogger.DEFAULT.InfoFormat("Run process starttime (Manual Synchronization): {0}, JobID: {1}, IP Address: {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), jobId, HttpContext.Current.Request.UserHostAddress);
            AddTracking("OFFLINE_SYNC", null);
            return JobBLL.AddSynOfflineJob(jobId);
        }

        /// <summary>
        /// The activity list JSON passes through CommonUtil.EncryptJsonPassword before either reply
        /// path, so JSONP and normal callers get the same transformed text.
        /// </summary>
        [WebMethod(Description = "string FindJsonActivityList(int limit)")]
        public string FindJsonActivityList(int limit) {
            string json = CommonUtil.EncryptJsonPassword(JobBLL.FindJsonActivityList(limit));
            InvokeJsonResponse(HttpContext.Current, json);
            return json;
        }

        /// <summary>
        /// nodeId is converted to int only to validate it. A value that does not convert to a
        /// positive number yields a plain message string; otherwise the original string is what
        /// goes to FindFlowLogList.
        /// </summary>
        [WebMethod(Description = "string FindJsonFlowLog(string nodeId)")]
        public string FindJsonFlowLog(string nodeId) {
            int id = CommonUtil.GetObjTranNull<int>(nodeId);
            if (id <= 0) {
                return "The nodeId parameter can't be empty or zero.";
            }
            var list = JobBLL.FindFlowLogList(nodeId);
            List<object> jsonList = new List<object>();
            foreach (FlowLog fl in list) {
                // Each entry is reduced to its text and a time formatted as yyyy-MM-dd H:mm:ss. H
                // has no leading zero, so nine in the morning prints as 9:05:00. The UTC round
                // trip leaves the value expressed in local time.
                jsonList.Add(new {
                    log = fl.LogInfo,
                    creatTime = fl.CreateTime.ToUniversalTime().ToLocalTime().ToString("yyyy-MM-dd H:mm:ss")
                });
            }
            string json = CommonUtil.JsonSerializer(jsonList);
            // JSONP receives the list itself, while normal callers get the string serialized just
            // above.
            InvokeJsonResponse(HttpContext.Current, jsonList);
            return json;
        }

        /// <summary>
        /// Same integer division by 1024*1024 as IfExistsFolderAtServer, but without checking first
        /// that the path exists.
        /// </summary>
        [WebMethod(Description = "string GetDiskSpace()")]
        public string GetDiskSpace(string filePath) {
            long size = JobBLL.GetDiskSpace(filePath);
            return (size / (1024 * 1024)).ToString();
        }

        /// <summary>
        /// Passes an empty condition dictionary to FindInventory and serializes whatever it
        /// returns.
        /// </summary>
        [WebMethod(Description = "string FindInventoryList()")]
        public string FindInventoryList() {
            Dictionary<string, string> condition = new Dictionary<string, string>();
            return CommonUtil.JsonSerializer(JobBLL.FindInventory(condition));
        }

        [WebMethod(Description = "string FindTaskList(string inventoryId)")]
        public string FindTaskByInventory(int inventoryId) {
            return CommonUtil.JsonSerializer(JobBLL.FindInventoryTaskList(inventoryId));
        }

        /// <summary>
        /// Read-only users get a no-op. The raw comma list is audited first. Each entry is then
        /// converted and only values above zero are kept; for example, "3,0,7" becomes [3, 7]
        /// before RemoveJobInventorys runs.
        /// </summary>
        [WebMethod(Description = "void RemoveInventory(string inventoryId)")]
        public void RemoveInventory(string inventoryIds) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            AddTracking("DELETE_INVENTORY", inventoryIds);
            string[] invs = inventoryIds.Split(',');
            List<int> list = new List<int>();
            foreach (string inv in invs) {
                int id = CommonUtil.GetObjTranNull<int>(inv);
                if (id > 0) {
                    list.Add(id);
                }
            }
            JobBLL.RemoveJobInventorys(list);
        }

        /// <summary>
        /// Same parsing as RemoveInventory: "12,0,5" is audited as given, then becomes [12, 5] for
        /// RemoveJobTasks.
        /// </summary>
        [WebMethod(Description = "void RemoveTask(string taskIds)")]
        public void RemoveTask(string taskIds) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            AddTracking("DELETE_TASK", taskIds);
            string[] inventoryId = taskIds.Split(',');
            List<int> list = new List<int>();
            foreach (string str in inventoryId) {
                int id = CommonUtil.GetObjTranNull<int>(str);
                if (id > 0) {
                    list.Add(id);
                }
            }
            JobBLL.RemoveJobTasks(list);
        }

        /// <summary>
        /// Read-only users see the license with CompanyName and ActivationKey blanked; other users
        /// get it unchanged.
        /// </summary>
        [WebMethod(Description = "string GetLicenseInfo(string company,string activateKey)")]
        public string GetLicenseInfo() {
            LicenseInfo licenseInfo = LicenseBLL.GetLicenseInfoByCfg();
            if (IsNormalizeReadOnly()) {
                licenseInfo.CompanyName = "";
                licenseInfo.ActivationKey = "";
            }
            return CommonUtil.JsonSerializer(licenseInfo);
        }

        /// <summary>
        /// The audit entry stores company and key exactly as entered, while registration receives
        /// them trimmed. A value with surrounding spaces is therefore logged with them but
        /// registered without them.
        /// </summary>
        [WebMethod(Description = "string RegisterLicense(string company,string activateKey)")]
        public string RegisterLicense(string company, string activateKey) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            AddTracking("REGISTER_LICENSE", string.Format("Company Name:{0}, Activation Key:{1}", company, activateKey));
            string flag = CommonUtil.JsonSerializer(LicenseBLL.RegisterLicense(company.Trim(), activateKey.Trim()));
            return flag;
        }

        /// <summary>
        /// The SSRS settings pass through EncryptUtil.EncryptObject before serialization, so the
        /// reply carries the object as that helper returns it.
        /// </summary>
        [WebMethod(Description = "string GetSSRSConfig()")]
        public string GetSSRSConfig() {
            return CommonUtil.JsonSerializer(EncryptUtil.EncryptObject<SSRSCfg>(JobBLL.GetSSRSConfig()));
        }

        /// <summary>
        /// Same flow as GetSSRSConfig for the BI settings, but serialized with
        /// JsonFormateSerializer.
        /// </summary>
        [WebMethod(Description = "string GetNormalizeBIConfig()")]
        public string GetNormalizeBIConfig() {
            return CommonUtil.JsonFormateSerializer(EncryptUtil.EncryptObject<NormalizeBICfg>(JobBLL.GetNormalizeBIConfig()));
        }

        /// <summary>
        /// The posted JSON is parsed to SSRSCfg and saved without an audit entry. Read-only users
        /// get NoAuth.
        /// </summary>
        [WebMethod(Description = "string SaveSSRSConfig(string jsonSSRSCfg)")]
        public string SaveSSRSConfig(string jsonSSRSCfg) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            return JobBLL.SaveSSRSConfig(CommonUtil.JsonDeserialize<SSRSCfg>(jsonSSRSCfg));
        }

        /// <summary>
        /// CheckedAutoPopuBI equal to 1 is audited as ACTIVATE_ANALYZE; any other value, including
        /// 0, is audited as DESACTIVATE_ANALYZE, with the raw JSON as data. The read-only check
        /// sits inside the try, and any failure from parsing onward returns the exception message.
        /// </summary>
        [WebMethod(Description = "string SaveNormalizeBIConfig(string jsonNBICfg)")]
        public string SaveNormalizeBIConfig(string jsonNBICfg) {
            try {
                if (IsNormalizeReadOnly()) {
                    return Resource_en.NoAuth;
                }
                NormalizeBICfg cfg = CommonUtil.JsonDeserialize<NormalizeBICfg>(jsonNBICfg);
                if (cfg.CheckedAutoPopuBI == 1) {
                    AddTracking("ACTIVATE_ANALYZE", jsonNBICfg);
                } else {
                    AddTracking("DESACTIVATE_ANALYZE", jsonNBICfg);
                }
                return JobBLL.SaveNormalizeBIConfig(cfg);
            } catch (Exception ex) {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Parses the SSRS settings and returns the business layer's test result text.
        /// </summary>
        [WebMethod(Description = "bool TestSSRSConnection(string jsonSSRSCfg)")]
        public string TestSSRSConnection(string jsonSSRSCfg) {
            SSRSCfg cfg = CommonUtil.JsonDeserialize<SSRSCfg>(jsonSSRSCfg);
            return JobBLL.TestSSRS(cfg);
        }

        /// <summary>
        /// Parses the BI settings and returns the business layer's connection test result text.
        /// </summary>
        [WebMethod(Description = "bool TestNBIConnection(string jsonNBICfg)")]
        public string TestNBIConnection(string jsonNBICfg) {
            NormalizeBICfg cfg = CommonUtil.JsonDeserialize<NormalizeBICfg>(jsonNBICfg);
            return JobBLL.TestNBIConnection(cfg);
        }

        /// <summary>
        /// Read-only users get NoAuth; otherwise issueArg is handed to the business layer and its
        /// string returned.
        /// </summary>
        [WebMethod(Description = "bool GetDiagnosticData(string issueArg)")]
        public string GetDiagnosticData(string issueArg) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            return JobBLL.GetDiagnosticData(issueArg);
        }


        /// <summary>
        /// Returns the locations the business layer finds for the given SSRS settings as a JSON
        /// array.
        /// </summary>
        [WebMethod(Description = "string GetSSRSLocation(string jsonSSRSCfg)")]
        public string GetSSRSLocation(string jsonSSRSCfg) {
            SSRSCfg cfg = CommonUtil.JsonDeserialize<SSRSCfg>(jsonSSRSCfg);
            List<string> list = JobBLL.GetSSRSLocation(cfg);
            return CommonUtil.JsonSerializer(list);
        }

        /// <summary>
        /// Serializes the stored catalog process for the client; CheckCatalogUpdateStatus and
        /// ReadLastCatalogUpdate read fields of the same object.
        /// </summary>
        [WebMethod(Description = "string GetCatalogConfig()")]
        public string GetCatalogProcess() {
            return CommonUtil.JsonSerializer(JobBLL.GetCatalogProcess());
        }
        [WebMethod(Description = "string GetCataDownLinkBySoftOption(int isCheckSoftOption)")]
        public string GetCataDownLinkBySoftOption(int isCheckSoftOption) {
            return JobBLL.GetCataDownLinkBySoftOption(isCheckSoftOption);
        }

        /// <summary>
        /// Creates an empty catalog process and returns the id the business layer assigns, or -1
        /// for read-only users.
        /// </summary>
        [WebMethod(Description = "int AddCatalogProcess()")]
        public int AddCatalogProcess() {
            if (IsNormalizeReadOnly()) {
                return -1;
            }
            CatalogProcess catalog = CatalogProcess.CreateEmpty();
            int processId = JobBLL.AddCatalogProcess(catalog);
            return processId;
        }

        /// <summary>
        /// Audits the ProcessData text of the posted catalog, then saves it. Read-only users get a
        /// no-op.
        /// </summary>
        [WebMethod(Description = "void UpdateCatalogProcess(string jsonProcess)")]
        public void UpdateCatalogProcess(string jsonProcess) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            CatalogProcess catalog = CommonUtil.JsonDeserialize<CatalogProcess>(jsonProcess);
            AddTracking("UPDATE_CATALOG_SETTINGS", catalog.ProcessData);
            JobBLL.UpdateCatalogProcess(catalog);
        }

        /// <summary>
        /// Returns the business layer's verification result for the given job and file path.
        /// </summary>
        [WebMethod(Description = "bool VerifyCataFile(string jobId,string filePath)")]
        public bool VerifyCataFile(string jobId, string filePath) {
            return JobBLL.VerifyCataFile(jobId, filePath);
        }

        /// <summary>
        /// Hands the uploaded catalog file path to the business layer for the given job.
        /// </summary>
        [WebMethod(Description = "void handleUploadCataFile(string jobId,string filePath)")]
        public void handleUploadCataFile(string jobId, string filePath) {
            JobBLL.handleUploadCataFile(jobId, filePath);
        }

        /// <summary>
        /// Parses the JSON as CatalogProcess so the business layer can test the connection
        /// described by it.
        /// </summary>
        [WebMethod(Description = "bool TestProxyConnect(string jsonProcess)")]
        public bool TestProxyConnect(string jsonProcess) {
            CatalogProcess catalog = CommonUtil.JsonDeserialize<CatalogProcess>(jsonProcess);
            return JobBLL.TestProxyConnect(catalog);
        }

        /// <summary>
        /// Returns false for read-only users; otherwise returns the business layer's result.
        /// </summary>
        [WebMethod(Description = "bool UseUiSynCatalog()")]
        public bool UseUiSynCatalog() {
            if (IsNormalizeReadOnly()) {
                return false;
            }
            return JobBLL.UseUiSynCatalog();
        }

        /// <summary>
        /// Direct pass-through of the business layer's service connection test.
        /// </summary>
        [WebMethod(Description = "bool TestServiceConnect()")]
        public bool TestServiceConnect() {
            return JobBLL.TestServiceConnect();
        }

        /// <summary>
        /// The returned TransferFileInfo is serialized to JSON; SaveDownloadFile and
        /// HandleDownloadFile below accept that same type as JSON input.
        /// </summary>
        [WebMethod(Description = "string PubTechnopedia(string jsonRequest)")]
        public string PubTechnopedia(string technopediaWeb, string jsonRequest, bool isFirst) {
            TransferFileInfo fileInfo = JobBLL.HandlerTechnopedia(technopediaWeb, jsonRequest, isFirst);
            return CommonUtil.JsonSerializer(fileInfo);
        }

        /// <summary>
        /// Read-only users get a no-op; otherwise the transfer info is parsed and saved.
        /// </summary>
        [WebMethod(Description = "string PubTechnopedia(string jsonRequest)")]
        public void SaveDownloadFile(string jsonTransferFileInfo) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            JobBLL.SaveDownloadFile(CommonUtil.JsonDeserialize<TransferFileInfo>(jsonTransferFileInfo));
        }

        /// <summary>
        /// Read-only users get a no-op; otherwise the transfer info is parsed and handled for the
        /// given job.
        /// </summary>
        [WebMethod(Description = "void handleDownloadFile(string jsonFileInfo)")]
        public void HandleDownloadFile(string jsonFileInfo, string jobId) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            JobBLL.HandleDownloadFile(CommonUtil.JsonDeserialize<TransferFileInfo>(jsonFileInfo), jobId);
        }

        /// <summary>
        /// Read-only users get a no-op; otherwise it makes the same AddSynOfflineJob call as
        /// ManualSychronize, without logging or auditing.
        /// </summary>
        [WebMethod(Description = "void ExcuteUpdateAction()")]
        public void ExcuteUpdateAction(int jobId) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            JobBLL.AddSynOfflineJob(jobId);
        }

        /// <summary>
        /// Read-only users get NoAuth; otherwise all three values go to the business layer, which
        /// returns the reply text.
        /// </summary>
        [WebMethod(Description = "string UploadUnmatchFile(string path,string unmatch_web,string jsonUnmatch)")]
        public string UploadUnmatchFile(string path, string unmatch_web, string jsonUnmatch) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            return JobBLL.UploadUnmatchFile(path, unmatch_web, jsonUnmatch);
        }

        /// <summary>
        /// Read-only users get a no-op; otherwise the state update for the named file is delegated.
        /// </summary>
        [WebMethod(Description = "void UpdateUnmatchFileState(string fileName)")]
        public void UpdateUnmatchFileState(string fileName) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            JobBLL.UpdateUnmatchFileState(fileName);
        }

        /// <summary>
        /// Returns the business layer's string for the given unmatched type.
        /// </summary>
        [WebMethod(Description = "string GetUnmatchFiles(string unmatchType)")]
        public string GetUnmatchFiles(string unmatchType) {
            return JobBLL.GetUnmatchFiles(unmatchType);
        }

        /// <summary>
        /// The id is only validated. A value that does not convert to a positive int throws, which
        /// the web service layer reports to the caller as an error. The original string goes to
        /// GetCataDownloadState.
        /// </summary>
        [WebMethod(Description = "string RefreshCataDownState()")]
        public string RefreshCataDownState(string jobId) {
            int id = CommonUtil.GetObjTranNull<int>(jobId);
            if (id <= 0) {
                throw new Exception("The jobId parameter can not be empty or zero.");
            }
            return JobBLL.GetCataDownloadState(jobId);
        }

        /// <summary>
        /// Same validation as RefreshCataDownState, then reads the unmatched upload state.
        /// </summary>
        [WebMethod(Description = "string RefreshCataUnmatchState()")]
        public string RefreshCataUnmatchState(string jobId) {
            int id = CommonUtil.GetObjTranNull<int>(jobId);
            if (id <= 0) {
                throw new Exception("The jobId parameter can not be empty or zero.");
            }
            return JobBLL.GetUnmatchUploadState(jobId);
        }

        /// <summary>
        /// Same validation pattern on id before reading the current unmatched state.
        /// </summary>
        [WebMethod(Description = "string GetUnmatchState(string ID)")]
        public string GetCurrUnmatchState(string id) {
            int flag = CommonUtil.GetObjTranNull<int>(id);
            if (flag <= 0) {
                throw new Exception("The id parameter can not be empty or zero.");
            }
            return JobBLL.GetCurrUnmatchState(id);
        }

        /// <summary>
        /// Returns the business layer's update state string for the job unchanged.
        /// </summary>
        [WebMethod(Description = "string GetUpdateState(string jobId)")]
        public string GetUpdateState(string jobId) {
            return JobBLL.GetUpdateState(jobId);
        }

        /// <summary>
        /// Returns the business layer's last-info and status string for the job unchanged.
        /// </summary>
        [WebMethod(Description = "string GetJobLastInfoAndStatus(string jobId)")]
        public string GetJobLastInfoAndStatus(string jobId) {
            return JobBLL.GetJobLastInfoAndStatus(jobId);
        }

        /// <summary>
        /// Passes the name to the business layer and returns its string result.
        /// </summary>
        [WebMethod(Description = "string SetJobName(string jobName)")]
        public string SetJobName(string jobName) {
            return JobBLL.SetJobName(jobName);
        }

        /// <summary>
        /// Serializes the business layer's process status object.
        /// </summary>
        [WebMethod(Description = "string GetJobProcessStatus()")]
        public string GetJobProcessStatus() {
            return CommonUtil.JsonSerializer(JobBLL.GetJobProcessStatus());
        }

        [WebMethod(Description = "string GetProcessInfo()")]
        public string GetProcessInfo() {
            return CommonUtil.JsonSerializer(JobBLL.GetProcessInfo());
        }

        /// <summary>
        /// Direct pass-through of the license layer's trial-key check.
        /// </summary>
        [WebMethod(Description = "bool IsTrialKey()")]
        public bool IsTrialKey() {
            return LicenseBLL.IsTrialKey();
        }

        /// <summary>
        /// Serializes the reporting list supplied by the license layer.
        /// </summary>
        [WebMethod(Description = "string GetReportings()")]
        public string GetReportings() {
            return CommonUtil.JsonSerializer(LicenseBLL.GetReportings());
        }

        /// <summary>
        /// Returns whether the BI feature is active according to the business layer.
        /// </summary>
        [WebMethod(Description = "bool IsActiveBI()")]
        public bool IsActiveBI() {
            return JobBLL.IsActiveNormalizeBI();
        }
        [WebMethod(Description = "bool IsActiveSSRS()")]
        public bool IsActiveSSRS() {
            return JobBLL.IsActiveSSRS();
        }
        /// <summary>
        /// The JSON is read as BaseJobProcess for its typed fields and also kept whole in
        /// ProcessData, so the license check receives the full original text alongside the base
        /// fields.
        /// </summary>
        [WebMethod(Description = "bool CheckLicense()")]
        public bool CheckLicense(string jobProcess) {
            BaseJobProcess process = CommonUtil.JsonDeserialize<BaseJobProcess>(jobProcess);
            process.ProcessData = jobProcess;
            return JobBLL.CheckLicense(process);
        }

        /// <summary>
        /// Serializes the current proxy configuration from the business layer.
        /// </summary>
        [WebMethod(Description = "string GetProxyConfig()")]
        public string GetProxyConfig() {
            return CommonUtil.JsonSerializer(JobBLL.GetProxyConfig());
        }

        /// <summary>
        /// Read-only users get NoAuth. Otherwise the raw JSON is audited as UPDATE_LAN_SETTINGS
        /// before it is parsed to ProxyCfg and saved.
        /// </summary>
        [WebMethod(Description = "string SaveProxyConfig(string jsonProxyCfg)")]
        public string SaveProxyConfig(string jsonProxyCfg) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            AddTracking("UPDATE_LAN_SETTINGS", jsonProxyCfg);
            return JobBLL.SaveProxyConfig(CommonUtil.JsonDeserialize<ProxyCfg>(jsonProxyCfg));
        }

        /// <summary>
        /// Forwards the URL, credentials and isScopeApp flag to the business layer's API connection
        /// test and returns its string.
        /// </summary>
        [WebMethod(Description = "string GetMappingTableConfig(string jobType)")]
        public string TestAPIConnection(string url, string userName, string userPwd, int isScopeApp) {
            return JobBLL.TestAPIConnection(url, userName, userPwd, isScopeApp);
        }

        /// <summary>
        /// Parses the proxy settings and returns the script-proxy test result.
        /// </summary>
        [WebMethod(Description = "string TestConnectScritProxy(string proxyCfg)")]
        public string TestConnectScritProxy(string proxyCfg) {
            return JobBLL.TestConnectScriptProxy(CommonUtil.JsonDeserialize<ProxyCfg>(proxyCfg));
        }
        /// <summary>
        /// Parses the proxy settings and returns the server-proxy test result.
        /// </summary>
        [WebMethod(Description = "string TestConnectServerProxy(string proxyCfg)")]
        public string TestConnectServerProxy(string proxyCfg) {
            return JobBLL.TestConnectServerProxy(CommonUtil.JsonDeserialize<ProxyCfg>(proxyCfg));
        }

        /// <summary>
        /// Returns the business layer's string for the given job and log id unchanged.
        /// </summary>
        [WebMethod(Description = "string FindJsonFlowLogByJobId(int jobId)")]
        public string FindJsonFlowLogByJobId(int jobId, int logId) {
            string logLevel = JobBLL.FindJsonFlowLogByJobId(jobId, logId);
            return logLevel;
        }

        /// <summary>
        /// Serializes the statistics object the business layer returns for the job.
        /// </summary>
        [WebMethod(Description = "string FindJsonFlowLogByJobId(int jobId)")]
        public string GetStatsByJobId(int jobId) {
            return CommonUtil.JsonSerializer(JobBLL.GetStatsByJobId(jobId));
        }

        /// <summary>
        /// Serializes the results object the business layer returns for the job.
        /// </summary>
        [WebMethod(Description = "string GetResultsByJobId(int jobId)")]
        public string GetResultsByJobId(int jobId) {
            string result = CommonUtil.JsonSerializer(JobBLL.GetResultsByJobId(jobId));
            return result;
        }
        /// <summary>
        /// Returns whether the combined job includes the named data source, as decided by the
        /// business layer.
        /// </summary>
        [WebMethod(Description = "bool IsContainsServiceNow(int combineJobId)")]
        public bool IsContainsServiceNow(int combineJobId) {
            return JobBLL.IsContainsServiceNow(combineJobId);
        }

        /// <summary>
        /// Read-only users get a no-op; otherwise the named file is removed through the business
        /// layer.
        /// </summary>
        [WebMethod(Description = "void DeleteUnmatchFile(string fileName)")]
        public void DeleteUnmatchFile(string fileName) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            JobBLL.DeleteUnmatchFile(fileName);
        }

        /// <summary>
        /// Audits DELETE_PROCESS before parsing the JSON, so a malformed body still leaves an audit
        /// entry. The business result goes out as JSONP when a callback is present.
        /// </summary>
        [WebMethod(Description = "DeleteProcess(string jsonString)")]
        public string DeleteProcess(string jsonString) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            AddTracking("DELETE_PROCESS", null);
            BaseJobProcess result = CommonUtil.JsonDeserialize<BaseJobProcess>(jsonString);
            string del = JobBLL.DeleteProcess(result);
            InvokeJsonResponse(HttpContext.Current, del);
            return del;
        }

        /// <summary>
        /// Read-only users get a no-op; otherwise the int setting is passed to the business layer.
        /// </summary>
        [WebMethod(Description = "UpdatePowerPivotConfig(string jsonString)")]
        public void UpdatePowerPivotConfig(int powerpivot) {
            if (IsNormalizeReadOnly()) {
                return;
            }
            JobBLL.UpdatePowerPivotConfig(powerpivot);
        }

        /// <summary>
        /// The data source JSON is passed as text, and the business layer's job name is returned.
        /// </summary>
        [WebMethod(Description = "GetJobNameByDataSource(string jsonDataSourceString)")]
        public string GetJobNameByDataSource(string jsonDataSource) {
            return JobBLL.GetJobNameByDataSource(jsonDataSource);
        }

        /// <summary>
        /// Ignores SYNCHRONIZE jobs. A jobId of zero or less returns the status of the most
        /// recently updated remaining job, and a positive id returns that job's status. An empty
        /// string means no jobs or no match; for example, with jobs 4 (updated later) and 5, a
        /// jobId of 0 gives job 4's status.
        /// </summary>
        [WebMethod(Description = "string CheckProcessStatus(int jobId)")]
        public string CheckProcessStatus(int jobId) {
            string jobStatus = "";
            var list = JobBLL.FindJobList().FindAll(i => i.JobType != "SYNCHRONIZE");
            if (list.Count > 0) {
                if (jobId <= 0) {
                    jobStatus = list.OrderByDescending(i => i.UpdateTime).First().Status;
                } else {
                    var job = list.Find(i => i.JobId == jobId);
                    if (job != null) {
                        jobStatus = job.Status;
                    }
                }
            }
            return jobStatus;
        }
        /// <summary>
        /// Returns the most recent update time among non-SYNCHRONIZE jobs in the current culture's
        /// "g" short date and time pattern, or an empty string when there are none.
        /// </summary>
        [WebMethod(Description = "string ReadLastProcessRun()")]
        public string ReadLastProcessRun() {
            var list = JobBLL.FindJobList().FindAll(i => i.JobType != "SYNCHRONIZE");
            string lastRunTime = "";
            if (list.Count > 0) {
                var job = list.OrderByDescending(n => n.UpdateTime).First();
                lastRunTime = job.UpdateTime.ToUniversalTime().ToLocalTime().ToString("g");
            }
            return lastRunTime;
        }

        /// <summary>
        /// Returns the Status field of the stored catalog process.
        /// </summary>
        [WebMethod(Description = "string CheckCatalogUpdateStatus()")]
        public string CheckCatalogUpdateStatus() {
            var catalog = JobBLL.GetCatalogProcess();
            return catalog.Status;
        }
        /// <summary>
        /// Formats the catalog's update time with the same "g" pattern used by ReadLastProcessRun.
        /// </summary>
        [WebMethod(Description = "string ReadLastCatalogUpdate()")]
        public string ReadLastCatalogUpdate() {
            var catalog = JobBLL.GetCatalogProcess();
            return catalog.UpdateTime.ToUniversalTime().ToLocalTime().ToString("g");
        }

        /// <summary>
        /// Returns the version string from the business layer unchanged.
        /// </summary>
        [WebMethod(Description = "string ReadNormalizeVersion()")]
        public string ReadNormalizeVersion() {
            var version = JobBLL.GetNormalizeVersion();
            return version;
        }

        [WebMethod(Description = "string GetUpdateSetReadme()")]
        public string GetUpdateSetReadme() {
            return JobBLL.GetUpdateSetReadme();
        }
        /// <summary>
        /// Returns "" on success, NoAuth for read-only users, or the exception message after
        /// logging.
        /// </summary>
        [WebMethod(Description = "string DeployUpdateSet()")]
        public string DeployUpdateSet() {
            try {
                if (IsNormalizeReadOnly()) {
                    return Resource_en.NoAuth;
                }
                AddTracking("DEPLOY_UPDATESET", null);
                JobBLL.DeployUpdateSet();
                return "";
            } catch (Exception ex) {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }
        [WebMethod(Description = "bool CheckUpdateSet()")]
        public bool CheckUpdateSet() {
            return JobBLL.CheckUpdateSet();
        }

        /// <summary>
        /// Successful runs reply with JSON {processId: id} and failures with {message: ...}, while
        /// the first read-only check returns the bare NoAuth text rather than JSON. The start is
        /// logged before the business call.
        /// </summary>
        [WebMethod(Description = "string OfflineSynchronization(string filePath, string netUsername, string netPassword)")]
        public string OfflineSynchronization(string filePath, string netUsername, string netPassword) {
            try {
                if (IsNormalizeReadOnly()) {
                    return Resource_en.NoAuth;
                }
                SOLDERALogger.DEFAULT.InfoFormat("Run process starttime (Offline Synchronization): {0}, IP Address: {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), HttpContext.Current.Request.UserHostAddress);
                if (IsNormalizeReadOnly()) {
                    return CommonUtil.JsonSerializer(new { message = Resource_en.NoAuth });
                }                
                int id = JobBLL.OfflineSynchronization(filePath, netUsername, netPassword);
                return CommonUtil.JsonSerializer(new { processId = id });
            } catch (Exception ex) {
                SOLDERALogger.WEB.Error(ex);
                return CommonUtil.JsonSerializer(new { message = ex.Message });
            }
        }

        /// <summary>
        /// Builds one download link per unmatched file, or returns "" when the list is null. The
        /// site's base address is the request URL cut just before /Services/CommonService.asmx.
        /// Links therefore point at ashx/DowloadFile.ashx on the same site, with type UNMATCH, the
        /// file's directory, its name and the process id as query values.
        /// </summary>
        [WebMethod(Description = "string DownloadUnmatchedData(int processId)")]
        public string DownloadUnmatchedData(int processId) {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            AddTracking("DOWNLOAD_UNMATCHED_DATA", processId);
            // The Substring in the loop below relies on this service path segment being found in
            // the request URL.
            int idx = HttpContext.Current.Request.Url.ToString().IndexOf("/Services/CommonService.asmx", StringComparison.OrdinalIgnoreCase);
            var list = JobBLL.FindUnmatchedDataList(processId);
            if (list == null) { return ""; }
            List<object> jsonList = new List<object>();
            foreach (var item in list) {
                // The directory comes from FilePath while the name comes from FileName, each
                // reduced with the matching Path method.
                string path = string.Format("{0}/ashx/DowloadFile.ashx?type={1}&path={2}&filename={3}&id={4}",
                    HttpContext.Current.Request.Url.ToString().Substring(0, idx),
                    "UNMATCH",
                    Path.GetDirectoryName(item.FilePath),
                    Path.GetFileName(item.FileName),
                    processId
                    );
                jsonList.Add(new {
                    name = Path.GetFileName(item.FileName),
                    path = path
                });
            }
            return CommonUtil.JsonSerializer(jsonList);
        }

        /// <summary>
        /// Read-only users get NoAuth; otherwise the action is audited, performed, and "" returned.
        /// </summary>
        [WebMethod(Description = "string ActivateNormalizeConsole()")]
        public string ActivateNormalizeConsole() {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            AddTracking("ACTIVATE_NORMALIZE_CONSOLE", null);
            JobBLL.ActivateNormalizeConsole();
            return "";
        }

        /// <summary>
        /// Mirror of ActivateNormalizeConsole, audited as DESACTIVATE_NORMALIZE_CONSOLE.
        /// </summary>
        [WebMethod(Description = "string DeactivateNormalizeConsole()")]
        public string DeactivateNormalizeConsole() {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            AddTracking("DESACTIVATE_NORMALIZE_CONSOLE", null);
            JobBLL.DeactivateNormalizeConsole();
            return "";
        }

        /// <summary>
        /// Returns the catalog download URL held by the business layer.
        /// </summary>
        [WebMethod(Description = "string ReadOfflineCatalogURL()")]
        public string ReadOfflineCatalogURL() {
            return JobBLL.GetCataDownloadUrl();
        }

        /// <summary>
        /// Returns the business layer's encrypted form of the given password.
        /// </summary>
        [WebMethod(Description = "string EncryptPassword(string password)")]
        public string EncryptPassword(string password) {
            return JobBLL.EncryptPassword(password);
        }

        /// <summary>
        /// Read-only users get NoAuth; otherwise the action is audited before the business layer's
        /// result string is returned.
        /// </summary>
        [WebMethod(Description = "string ShrinkSqlSvrLogFile()")]
        public string ShrinkSqlSvrLogFile() {
            if (IsNormalizeReadOnly()) {
                return Resource_en.NoAuth;
            }
            AddTracking("SHRINK_SQLSERVER_LOGFILE", null);

            return JobBLL.ShrinkSqlSvrLogFile();
        }

        /// <summary>
        /// Passes both old and new license pairs to the license layer, which decides whether they
        /// differ.
        /// </summary>
        [WebMethod(Description = "string CheckLicenseChanged(string oldCompany, string oldKey, string newCompany, string newKey)")]
        public bool CheckLicenseChanged(string oldCompany, string oldKey, string newCompany, string newKey) {
            return LicenseBLL.CheckLicenseChanged(oldCompany, oldKey, newCompany, newKey);            
        }

        /// <summary>
        /// Every audit entry in this class goes through here, stamped with the current session's
        /// user name; the callers ignore the int it returns.
        /// </summary>
        private int AddTracking(string orpType, object data) {
            UserSession session = new UserSession(HttpContext.Current);
            return JobBLL.AddTracking(session.UserName, orpType, data);
        }

        /// <summary>
        /// For the five listed authentication modes, the method returns the fixed value -9999999
        /// without consulting the session. For any other mode it returns the session's own figure.
        /// </summary>
        [WebMethod(Description = "int MonitorLoginTimeout()")]
        public int MonitorLoginTimeout() {
            NormConfig normConfig = ServiceLocator.Instance.ConfigurationService.GetNormConfig();
            LDAPConfig lDAP = normConfig.Instance.LDAP;
            ApplicationAuth auth = lDAP.UserAuthentication;
            if (auth == ApplicationAuth.SSOX || auth == ApplicationAuth.SSOV3 || auth == ApplicationAuth.ASDP|| auth == ApplicationAuth.PingFederate || auth == ApplicationAuth.NetIQ) {
                return -9999999;
            }
            UserSession session = new UserSession(HttpContext.Current);
            return session.MonitorLoginTimeout();
        }

        /// <summary>
        /// Refreshes the session and always returns 1, so the value carries no status.
        /// </summary>
        [WebMethod(Description = "int KeepSessionActive()")]
        public int KeepSessionActive() {
            UserSession session = new UserSession(HttpContext.Current);
            session.KeepSessionActive();
            return 1;
        }

        /// <summary>
        /// Overwrites App_Data/UserConsoleIP.temp, since append is false, with the caller's address
        /// in UTF-8 and returns "Success" once written and flushed. An I/O error propagates as an
        /// exception.
        /// </summary>
        [WebMethod(Description = "string WriteUserConsoleIP()")]
        public string WriteUserConsoleIP() {
            string flag = "Fail";
            string tempmodel = Server.MapPath("~/App_Data/UserConsoleIP.temp");
            using (StreamWriter streamWriter = new StreamWriter(tempmodel, false, Encoding.UTF8)) {
                string value = HttpContext.Current.Request.UserHostAddress;
                streamWriter.Write(value);
                streamWriter.Flush();
                flag = "Success";
            }
            return flag;
        }

        /// <summary>
        /// Returns the business layer's string unchanged.
        /// </summary>
        [WebMethod(Description = "string GetKPFiles()")]
        public string GetKPFiles() {           
            return JobBLL.GetKPFiles();
        }
        #endregion
    }
}
