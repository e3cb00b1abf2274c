using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using LicenseLib;
using Newtonsoft.Json.Linq;
using SOLDERALog;
using torsatra.Common.Configuration;
using torsatra.Common.Const;
using torsatra.Common.DTO;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.DTO.Jober.Normalize;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.Model;
using torsatra.Common.Util;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// Processes: the console builds and checks each kind of process and keeps it in the Normalize
    /// service as a BaseJobProcess row whose ProcessData is the whole process as JSON; the row's own
    /// fields (id, status, combining) are what the service keeps up to date.
    /// </summary>
    public static partial class JobBLL
    {
        /// <summary>The answer of a check or file job that went well.</summary>
        private const string Succ = ConstMgr.JobProcess.XACTION_TEST_SUCC;

        #region Processes

        public static List<BaseJobProcess> FindJobList()
        {
            return ServiceLocator.Instance.JobService.FindJobList();
        }

        public static int GetNewProcessId()
        {
            return ServiceLocator.Instance.JobService.GetNewProcessId();
        }

        /// <summary>
        /// True while the process runs or is being cancelled.
        /// </summary>
        public static bool IsRunningProcess(int jobId)
        {
            BaseJobProcess row = ServiceLocator.Instance.JobService.GetJobProcess(jobId);
            return row != null && (row.Status == ConstMgr.JobProcess.JOB_STATUS_RUNNING
                || row.Status == ConstMgr.JobProcess.JOB_STATUS_CANCELING);
        }

        /// <summary>
        /// Deletes any kind of process (a top process with its sources); "" when done, else why not.
        /// </summary>
        public static string DeleteProcess(BaseJobProcess process)
        {
            return DeleteProcessById(process.JobId);
        }

        /// <summary>
        /// The name itself when no process has it, else the name with the first free " (n)" after it.
        /// </summary>
        public static string SetJobName(string jobName)
        {
            string name = (jobName ?? "").Trim();
            List<string> names = FindJobList().Select(p => p.JobName ?? "").ToList();
            string result = name;
            for (int i = 2; names.Exists(n => string.Equals(n, result, StringComparison.OrdinalIgnoreCase)); i++)
            {
                result = string.Format("{0} ({1})", name, i);
            }
            return result;
        }

        /// <summary>
        /// A free process name made from a data source's JSON: its type and where it reads from.
        /// </summary>
        public static string GetJobNameByDataSource(string jsonDataSource)
        {
            JObject source = JObject.Parse(jsonDataSource);
            string type = (string)source["DATABASE_TYPE"] ?? "";
            string name = ConstMgr.JobProcess.Instance.ValueOfKey(ConstMgr.JobProcess.AS_DATABASE_TYPE, type);
            string server = (string)source["SERVER_NAME"];
            string where = !string.IsNullOrEmpty(server)
                ? server + (string.IsNullOrEmpty((string)source["CATALOG_NAME"]) ? "" : "/" + (string)source["CATALOG_NAME"])
                : !string.IsNullOrEmpty((string)source["ZIP_FILE_PATH"]) ? Path.GetFileName(((string)source["ZIP_FILE_PATH"]).Replace('\\', '/'))
                : (string)source["URL"];
            return SetJobName(string.IsNullOrEmpty(where) ? name : name + " - " + where);
        }

        /// <summary>
        /// Id, name, type and status of each process but the catalog's.
        /// </summary>
        public static List<Dictionary<string, object>> GetJobProcessStatus()
        {
            return FindJobList().Where(p => p.JobType != ConstMgr.JobProcess.JOB_TYPE_SYNCHRONIZE)
                .Select(p => new Dictionary<string, object>
                {
                    { "JOB_ID", p.JobId }, { "JOB_NAME", p.JobName }, { "JOB_TYPE", p.JobType },
                    { "COMBINE_TO", p.CombineTo }, { "STATUS", p.Status }
                }).ToList();
        }

        /// <summary>
        /// How many top processes there are (TOTAL), how many run (RUNNING), and how many of each type.
        /// </summary>
        public static Dictionary<string, int> GetProcessInfo()
        {
            List<BaseJobProcess> top = FindJobList().FindAll(p => p.CombineTo <= 0 && p.JobType != ConstMgr.JobProcess.JOB_TYPE_SYNCHRONIZE);
            Dictionary<string, int> info = new Dictionary<string, int> { { "TOTAL", top.Count }, { "RUNNING", top.Count(p => IsRunningStatus(p.Status)) } };
            foreach (IGrouping<string, BaseJobProcess> type in top.GroupBy(p => p.JobType))
            {
                info[type.Key] = type.Count();
            }
            return info;
        }

        /// <summary>
        /// The process's STATUS, LAST_INFO and UPDATE_TIME as JSON; "" when there is no such process.
        /// </summary>
        public static string GetJobLastInfoAndStatus(string jobId)
        {
            BaseJobProcess row = ServiceLocator.Instance.JobService.GetJobProcess(CommonUtil.GetObjTranNull<int>(jobId));
            if (row == null)
            {
                return "";
            }
            return CommonUtil.JsonSerializer(new Dictionary<string, string>
            {
                { "STATUS", row.Status }, { "LAST_INFO", row.LastInfo }, { "UPDATE_TIME", row.UpdateTime.ToString("g") }
            });
        }

        public static NormalizeProcess CreateNewNormalizeProcess()
        {
            NormalizeProcess process = NormalizeProcess.CreateEmpty();
            process.JobId = GetNewProcessId();
            process.JobName = SetJobName(process.JobName);
            return process;
        }

        public static POProcess CreateNewPOProcess()
        {
            POProcess process = POProcess.CreateEmpty();
            process.JobId = GetNewProcessId();
            process.JobName = SetJobName("Purchase Order");
            process.POToolKey = ConstMgr.JobProcess.PO_TOOL_FILE;
            process.DataSource = new ZipFileSource { DataBaseType = ConstMgr.JobProcess.DATABASE_TYPE_FILE };
            return process;
        }

        public static DataMashUpProcess CreateNewMashUpProcess()
        {
            DataMashUpProcess process = DataMashUpProcess.CreateEmpty();
            process.JobId = GetNewProcessId();
            process.JobName = SetJobName("Data Mashup");
            process.MashupToolKey = ConstMgr.JobProcess.MASHUP_TOOL_FILE;
            process.FileSource = new ZipFileSource { DataBaseType = ConstMgr.JobProcess.DATABASE_TYPE_FILE };
            return process;
        }

        public static FingerPrintProcess CreateNewFingerPrintProcess()
        {
            return new FingerPrintProcess
            {
                JobId = GetNewProcessId(),
                JobName = SetJobName("Fingerprints"),
                JobType = ConstMgr.JobProcess.JOB_TYPE_FP,
                FPToolKey = "",
                FingerprintConfig = FingerprintCfg.CreateEmpty(),
                CredentialList = new List<Credential>(),
                CombineList = new List<JobCombine>(),
                ErrorMessage = "",
                LastInfo = ""
            };
        }

        public static int AddNormalizeProcess(NormalizeProcess process)
        {
            process.JobType = ConstMgr.JobProcess.JOB_TYPE_NORMALIZE;
            ReserveId(process);
            process.MeteringId = process.MigrationId = process.JobId;
            if (process.Metering != null) process.Metering.Id = process.JobId;
            if (process.Migration != null) process.Migration.Id = process.JobId;
            return AddProcess(process);
        }

        public static void UpdateNormalizeProcess(NormalizeProcess process)
        {
            UpdateProcess(process, ConstMgr.JobProcess.JOB_TYPE_NORMALIZE);
        }

        public static NormalizeProcess GetNormalizeProcess(int jobId)
        {
            return ReadProcess<NormalizeProcess>(jobId, ConstMgr.JobProcess.JOB_TYPE_NORMALIZE);
        }

        public static string DeleteNormalizeProcess(NormalizeProcess process)
        {
            return DeleteProcessById(process.JobId);
        }

        public static int AddNCMProcess(NCMProcess process)
        {
            process.JobType = ConstMgr.JobProcess.JOB_TYPE_NCM;
            ReserveId(process);
            process.MeteringId = process.MigrationId = process.JobId;
            if (process.Metering != null) process.Metering.Id = process.JobId;
            if (process.Migration != null) process.Migration.Id = process.JobId;
            return AddProcess(process);
        }

        public static void UpdateNCMProcess(NCMProcess process)
        {
            UpdateProcess(process, ConstMgr.JobProcess.JOB_TYPE_NCM);
        }

        /// <summary>
        /// The first top NCM process, or null.
        /// </summary>
        public static NCMProcess GetNCMProcess()
        {
            BaseJobProcess row = FindJobList().Find(p => p.JobType == ConstMgr.JobProcess.JOB_TYPE_NCM && p.CombineTo <= 0);
            return row == null ? null : GetNCMProcess(row.JobId);
        }

        public static NCMProcess GetNCMProcess(int jobId)
        {
            return ReadProcess<NCMProcess>(jobId, ConstMgr.JobProcess.JOB_TYPE_NCM);
        }

        public static string DeleteNCMProcess(NCMProcess process)
        {
            return DeleteProcessById(process.JobId);
        }

        public static int AddPOProcess(POProcess process)
        {
            process.JobType = ConstMgr.JobProcess.JOB_TYPE_PO;
            return AddProcess(process);
        }

        public static void UpdatePOProcess(POProcess process)
        {
            UpdateProcess(process, ConstMgr.JobProcess.JOB_TYPE_PO);
        }

        public static POProcess GetPOProcess(int jobId)
        {
            return ReadProcess<POProcess>(jobId, ConstMgr.JobProcess.JOB_TYPE_PO);
        }

        public static string DeletePOProcess(POProcess process)
        {
            return DeleteProcessById(process.JobId);
        }

        /// <summary>
        /// A data mashup is always a source of another process.
        /// </summary>
        public static int AddMashupProcess(DataMashUpProcess process)
        {
            if (process.CombineTo <= 0)
            {
                throw new ArgumentException("A data mashup source must be combined to a process.");
            }
            process.JobType = ConstMgr.JobProcess.JOB_TYPE_MASHUP;
            return AddProcess(process);
        }

        public static void UpdateDataMashupProcess(DataMashUpProcess process)
        {
            UpdateProcess(process, ConstMgr.JobProcess.JOB_TYPE_MASHUP);
        }

        /// <summary>
        /// The data mashup source; its caller reads it at once, so a missing one is an error here.
        /// </summary>
        public static DataMashUpProcess GetDataMashupProcess(int jobId)
        {
            DataMashUpProcess process = ReadProcess<DataMashUpProcess>(jobId, ConstMgr.JobProcess.JOB_TYPE_MASHUP);
            if (process == null)
            {
                throw new ArgumentException(string.Format("The process [{0}] does not exist.", jobId));
            }
            return process;
        }

        public static string DeleteMashupProcess(DataMashUpProcess process)
        {
            return DeleteProcessById(process.JobId);
        }

        public static int AddFingerPrintProcess(FingerPrintProcess process)
        {
            process.JobType = ConstMgr.JobProcess.JOB_TYPE_FP;
            return AddProcess(process);
        }

        public static void UpdateFingerPrintProcess(FingerPrintProcess process)
        {
            UpdateProcess(process, ConstMgr.JobProcess.JOB_TYPE_FP);
        }

        public static FingerPrintProcess GetFingerPrintProcess(int jobId)
        {
            return ReadProcess<FingerPrintProcess>(jobId, ConstMgr.JobProcess.JOB_TYPE_FP);
        }

        public static string DeleteFingerPrintProcess(FingerPrintProcess process)
        {
            return DeleteProcessById(process.JobId);
        }

        /// <summary>
        /// The metering settings of the Normalize or NCM process whose METERING_ID it is, or null.
        /// </summary>
        public static MeteringCfg GetMetering(int meteringId)
        {
            JObject data = FindProcessData(d => (int?)d["METERING_ID"] == meteringId);
            return data == null || data["METERING"] == null ? null : data["METERING"].ToObject<MeteringCfg>();
        }

        /// <summary>
        /// The migration settings of the Normalize or NCM process whose MIGRATION_ID it is, or null.
        /// </summary>
        public static MigrationCfg GetMigration(int migrationId)
        {
            JObject data = FindProcessData(d => (int?)d["MIGRATION_ID"] == migrationId);
            return data == null || data["MIGRATION"] == null ? null : data["MIGRATION"].ToObject<MigrationCfg>();
        }

        /// <summary>
        /// Normalize CM is installed when the norm configuration names a ConfigMgr server.
        /// </summary>
        public static bool IsInstallNCM()
        {
            return ServiceLocator.Instance.ConfigurationService.GetNormConfig().Instance.SCCMServers.Count > 0;
        }

        /// <summary>
        /// The catalog process; an empty one (id 0) while none is stored.
        /// </summary>
        public static CatalogProcess GetCatalogProcess()
        {
            BaseJobProcess row = FindJobList().Find(p => p.JobType == ConstMgr.JobProcess.JOB_TYPE_SYNCHRONIZE);
            return row == null ? CatalogProcess.CreateEmpty() : ReadProcess<CatalogProcess>(row.JobId, ConstMgr.JobProcess.JOB_TYPE_SYNCHRONIZE);
        }

        /// <summary>
        /// Stores the catalog process (there is one: its id when it is stored already).
        /// </summary>
        public static int AddCatalogProcess(CatalogProcess catalog)
        {
            catalog.JobType = ConstMgr.JobProcess.JOB_TYPE_SYNCHRONIZE;
            catalog.CombineTo = 0;
            return AddProcess(catalog);
        }

        /// <summary>
        /// Stores the catalog process, and its update and unmatch switches in the console's
        /// settings too, where the download page and the catalog downloads read them.
        /// </summary>
        public static void UpdateCatalogProcess(CatalogProcess catalog)
        {
            UpdateProcess(catalog, ConstMgr.JobProcess.JOB_TYPE_SYNCHRONIZE);
            ServiceLocator.Instance.ConfigurationService.UpdateConsoleNormConfig(new DataItem().SetData("IS_UPDATE_CATALOG", catalog.IsUpdateCatalog)
                .SetData("IS_UPDATE_SOFTWARE_ON", catalog.IsUpdateSoftwareOn).SetData("AUTO_SEND_UNMATCH", catalog.IsUploadUnmatch));
        }

        /// <summary>
        /// Whether the licence lets the process run: a valid licence, NCM processes only when it
        /// holds NCM alone, and the Analyze and SSRS outputs only when it holds them.
        /// </summary>
        public static bool CheckLicense(BaseJobProcess process)
        {
            LicenserHelper licenser = new LicenserHelper(GetCompName(), GetUserKey());
            string refusal = licenser.IsLicenseOK();
            if (!string.IsNullOrEmpty(refusal))
            {
                SOLDERALogger.WEB.Warn(refusal);
                return false;
            }
            if (licenser.IsOnlyContainsNCM() && process.JobType != ConstMgr.JobProcess.JOB_TYPE_NCM)
            {
                return false;
            }
            JObject data = string.IsNullOrEmpty(process.ProcessData) ? new JObject() : JObject.Parse(process.ProcessData);
            OutputFormatCfg output = data["OUTPUT_FORMAT"] == null ? OutputFormatCfg.CreateEmpty() : data["OUTPUT_FORMAT"].ToObject<OutputFormatCfg>();
            return (output.CheckedAutoPopuBI != 1 || licenser.IsContainBI()) && (output.CheckedActiveSSRS != 1 || licenser.IsConstrinSSRS());
        }

        #endregion

        #region Combining

        /// <summary>
        /// The combine rows of a top process (itself first, by index).
        /// </summary>
        public static List<JobCombine> FindJobCombineList(int jobId)
        {
            return ServiceLocator.Instance.JobService.FindJobCombineList(jobId);
        }

        public static string FindJsonJobCombineList(int jobId)
        {
            return CommonUtil.JsonSerializer(FindJobCombineList(jobId));
        }

        /// <summary>
        /// Every combine row of every top process.
        /// </summary>
        public static string FindJsonJobCombineList()
        {
            return CommonUtil.JsonSerializer(FindJobCombineList(0));
        }

        /// <summary>
        /// The top process's combine rows by index with each source's JOB_NAME and JOB_TYPE.
        /// </summary>
        public static string FindJobCombineNameJsonList(int jobId)
        {
            List<BaseJobProcess> jobs = FindJobList();
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (JobCombine combine in FindJobCombineList(jobId))
            {
                BaseJobProcess job = jobs.Find(p => p.JobId == combine.CombineJobId);
                list.Add(new Dictionary<string, object>
                {
                    { "ID", combine.Id }, { "JOB_ID", combine.JobId }, { "COMBINE_JOB_ID", combine.CombineJobId },
                    { "COMBINE_INDEX", combine.CombineIndex }, { "JOB_NAME", job == null ? "" : job.JobName },
                    { "JOB_TYPE", job == null ? "" : job.JobType }
                });
            }
            return CommonUtil.JsonSerializer(list);
        }

        /// <summary>
        /// What a new source of the given type needs to be combined to the top process: the top
        /// process's JOB_ID, JOB_NAME, JOB_TYPE and INVENTORY, the next COMBINE_INDEX, and the new
        /// source itself (NEW_PROCESS, JSON).
        /// </summary>
        public static DataItem GetCombineJobItem(int jobId, string jobType)
        {
            BaseJobProcess top = ServiceLocator.Instance.JobService.GetJobProcess(jobId);
            if (top == null || top.CombineTo > 0)
            {
                throw new ArgumentException(string.Format("The process [{0}] does not exist.", jobId));
            }
            JObject data = JObject.Parse(top.ProcessData);
            BaseJobProcess source;
            switch (jobType)
            {
                case ConstMgr.JobProcess.JOB_TYPE_NORMALIZE: source = CreateNewNormalizeProcess(); break;
                case ConstMgr.JobProcess.JOB_TYPE_PO: source = CreateNewPOProcess(); break;
                case ConstMgr.JobProcess.JOB_TYPE_MASHUP: source = CreateNewMashUpProcess(); break;
                default: throw new ArgumentException(string.Format("A [{0}] process can't be a source.", jobType));
            }
            source.CombineTo = jobId;
            return new DataItem().SetData("JOB_ID", top.JobId).SetData("JOB_NAME", top.JobName).SetData("JOB_TYPE", top.JobType)
                .SetData("INVENTORY", data["INVENTORY"] == null ? "" : data["INVENTORY"].ToString(Newtonsoft.Json.Formatting.None))
                .SetData("COMBINE_INDEX", FindJobCombineList(jobId).Count + 1)
                .SetData("NEW_PROCESS", CommonUtil.JsonSerializer(source));
        }

        /// <summary>
        /// Sets the order of the top process's sources (JSON list of COMBINE_JOB_ID with
        /// COMBINE_INDEX, the indexes 1..n once each) and its deduping (a COMBINE_DEDUPING_KEY
        /// when activated).
        /// </summary>
        public static void UpdateCombineIndexAndDeduping(string jsonCombineList, int jobId, int activateDeduping, string dedupingKey)
        {
            List<JobCombine> given = CommonUtil.JsonDeserialize<List<JobCombine>>(jsonCombineList) ?? new List<JobCombine>();
            List<JobCombine> stored = FindJobCombineList(jobId);
            if (stored.Count == 0)
            {
                throw new ArgumentException(string.Format("The process [{0}] does not exist.", jobId));
            }
            if (given.Count != stored.Count || given.Exists(g => !stored.Exists(s => s.CombineJobId == g.CombineJobId))
                || !given.Select(g => g.CombineIndex).OrderBy(i => i).SequenceEqual(Enumerable.Range(1, stored.Count)))
            {
                throw new ArgumentException("The combine list must give each source of the process its own index from 1.");
            }
            if (activateDeduping == 1 && ConstMgr.JobProcess.Instance.GetConstKeyByAsKey(ConstMgr.JobProcess.AS_COMBINE_DEDUPING_KEY)[dedupingKey ?? ""] == null)
            {
                throw new ArgumentException(string.Format("[{0}] is not a deduping key.", dedupingKey));
            }
            ServiceLocator.Instance.JobService.UpdateJobCombineList(jobId, given, (short)(activateDeduping == 1 ? 1 : 0), activateDeduping == 1 ? dedupingKey : "");
        }

        /// <summary>
        /// The top process's ACTIVATE_DEDUPING, DEDUPING_KEY and PRIORITY_LIST (source ids by index).
        /// </summary>
        public static string FindJsonDeduping(int jobId)
        {
            BaseJobProcess top = ServiceLocator.Instance.JobService.GetJobProcess(jobId);
            if (top == null)
            {
                return "";
            }
            top.CombineList = FindJobCombineList(jobId).OrderBy(c => c.CombineIndex).ToList();
            return CommonUtil.JsonSerializer(top.GetMetaData());
        }

        /// <summary>
        /// Whether the top process or one of its sources reads from ServiceNow.
        /// </summary>
        public static bool IsContainsServiceNow(int combineJobId)
        {
            List<int> ids = FindJobCombineList(combineJobId).Select(c => c.CombineJobId).ToList();
            ids.Add(combineJobId);
            return FindJobList().Exists(p => ids.Contains(p.JobId) && !string.IsNullOrEmpty(p.ProcessData)
                && (string)JObject.Parse(p.ProcessData)["DISCOVERY_TOOL_KEY"] == ConstMgr.JobProcess.DISCOVERY_TOOL_SERVICENOW);
        }

        #endregion

        #region Reference lists and config files

        /// <summary>Where the discovery tools and extractor configs are listed (SOLDERADiscCfgMgr).</summary>
        private static string ConfigFolder
        {
            get { return HostingEnvironment.MapPath("~/App_Data/Config"); }
        }

        public static List<ITDiscoverySource> GetITDiscoveryToolList()
        {
            return GetDiscoverySources("IT Discovery Tool");
        }

        public static List<ITDiscoverySource> GetFingerprintsSourceList()
        {
            return GetDiscoverySources("Fingerprints");
        }

        public static List<ITDiscoverySource> GetMashupSourceList()
        {
            return GetDiscoverySources("Data Mashup");
        }

        public static List<ITDiscoverySource> GetPOSourceList()
        {
            return GetDiscoverySources("Purchase Order");
        }

        /// <summary>
        /// The ConfigMgr versions Normalize CM reads from, as JSON.
        /// </summary>
        public static string GetSCCMDiscoveryToolList()
        {
            return CommonUtil.JsonSerializer(GetDiscoverySources("Normalize CM"));
        }

        /// <summary>
        /// The extractor configs of a discovery tool (its SHORT_NAME).
        /// </summary>
        public static List<NormalizeConfig> GetTaskExtractorConfigList(string discoveryToolName)
        {
            return GetDiscCfgMgr().GetNormalizeConfigList()
                .Where(c => string.Equals(c.DiscSource, discoveryToolName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public static List<NormalizeConfig> GetNCMTaskExtractorConfigList()
        {
            return GetDiscCfgMgr().GetNormalizeConfigList().Where(c => ToolName(c.DiscSource) == "Normalize CM").ToList();
        }

        /// <summary>
        /// The table configs a data mashup CSV can load into.
        /// </summary>
        public static List<TableCfg> GetMashupCfg()
        {
            return GetTableCfgMgr().GetTableCfgByType(ConstMgr.JobProcess.TABLE_TYPE_MASHUP);
        }

        public static List<TableCfg> GetPOCfg()
        {
            return GetTableCfgMgr().GetTableCfgByType(ConstMgr.JobProcess.TABLE_TYPE_PURCHASE_ORDER);
        }

        /// <summary>
        /// The database type an extractor config (a listed config's name, or an uploaded file)
        /// connects to.
        /// </summary>
        public static string GetDatabaseTypeFromConfigFile(string configDataSource)
        {
            NormalizeConfig listed = GetDiscCfgMgr().GetNormalizeConfig(configDataSource);
            if (listed != null && !string.IsNullOrEmpty(listed.DatabaseType))
            {
                return listed.DatabaseType;
            }
            TaskExtractorConfig config = ReadExtractorConfig(configDataSource);
            if (config.Connection == null)
            {
                throw new ArgumentException("The config file names no connection.");
            }
            return config.Connection.Type.ToString();
        }

        /// <summary>
        /// SUCC when the extractor config reads and has tables; an error tells what is wrong.
        /// </summary>
        public static string TestConfigFile(string configDataSource)
        {
            TaskExtractorConfig config = ReadExtractorConfig(configDataSource);
            if (config.Tables.Count == 0)
            {
                throw new ArgumentException("The config file has no tables.");
            }
            return Succ;
        }

        /// <summary>
        /// Keeps an uploaded extractor config in the process's folder and, when the process is
        /// stored, makes it the process's config. SUCC, or what is wrong.
        /// </summary>
        public static string SaveExtractorConfig(int jobId, string filePath)
        {
            try
            {
                if (TaskExtractorConfig.FromXML(File.ReadAllText(filePath)).Tables.Count == 0)
                {
                    return "The config file has no tables.";
                }
                string saved = CopyToJobFolder(jobId, filePath);
                BaseJobProcess row = ServiceLocator.Instance.JobService.GetJobProcess(jobId);
                if (row != null)
                {
                    JObject data = JObject.Parse(row.ProcessData);
                    data["EXTRACTOR_FILE_PATH"] = saved;
                    data["EXTRACTOR_FILE_NAME"] = Path.GetFileName(saved);
                    row.ProcessData = data.ToString(Newtonsoft.Json.Formatting.None);
                    ServiceLocator.Instance.JobService.UpdateJobProcess(row);
                }
                return Succ;
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Takes an uploaded task zip (its queries.txt an extractor config) as the ZIP source of the
        /// Normalize process. SUCC, or what is wrong.
        /// </summary>
        public static string UpdateNormlizeTaskZip(int jobId, string filePath)
        {
            return UpdateTaskZip(jobId, filePath, "DATASOURCE");
        }

        /// <summary>
        /// Takes an uploaded task zip as the file source of the data mashup process. SUCC, or what
        /// is wrong.
        /// </summary>
        public static string UpdateMashupTaskZip(int jobId, string filePath)
        {
            return UpdateTaskZip(jobId, filePath, "MASH_UP_FILE_SOURCE");
        }

        /// <summary>
        /// Checks the CSV (tableCfg.CsvName) against its configured table (TableCfgMgr): its header
        /// must hold the table's key columns. SUCC, or what is wrong.
        /// </summary>
        public static string VerifyMashupCsv(int jobId, TableCfg tableCfg)
        {
            try
            {
                TableCfgMgr manager = GetTableCfgMgr();
                if (manager[tableCfg.TableType, tableCfg.ObjectName] == null)
                {
                    return string.Format("The table [{0}/{1}] is not configured.", tableCfg.TableType, tableCfg.ObjectName);
                }
                EnsureNormConfigFile();
                manager.CreateExtratorTableByCsv(tableCfg);
                return Succ;
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// The text of a config file of the config folder; "" when there is none of that name.
        /// </summary>
        public static string GetConfigContent(string fileName)
        {
            SOLDERADiscCfgMgr manager = GetDiscCfgMgr();
            if (string.IsNullOrEmpty(fileName) || !File.Exists(Path.Combine(manager.ConfigFolder, Path.GetFileName(fileName))))
            {
                return "";
            }
            return manager.ReadTorsatraConfigFile(Path.GetFileName(fileName));
        }

        #endregion

        #region Inventories and tasks

        /// <summary>
        /// The inventories matching every condition (ID, JOB_ID, INVENTORY_NAME, STATUS).
        /// </summary>
        public static List<JobInventory> FindInventory(Dictionary<string, string> condition)
        {
            return ServiceLocator.Instance.JobService.FindInventoryList(condition);
        }

        public static List<JobTask> FindInventoryTaskList(int inventoryId)
        {
            return ServiceLocator.Instance.JobService.FindInventoryTaskList(inventoryId);
        }

        public static void RemoveJobInventorys(List<int> inventoryIds)
        {
            ServiceLocator.Instance.JobService.RemoveJobInventorys(inventoryIds);
        }

        public static void RemoveJobTasks(List<int> taskIds)
        {
            ServiceLocator.Instance.JobService.RemoveJobTasks(taskIds);
        }

        #endregion

        #region Process storage

        private static bool IsRunningStatus(string status)
        {
            return status == ConstMgr.JobProcess.JOB_STATUS_RUNNING || status == ConstMgr.JobProcess.JOB_STATUS_CANCELING;
        }

        /// <summary>
        /// Gives a new process a reserved id when it has none or its id is stored already.
        /// </summary>
        private static void ReserveId(BaseJobProcess process)
        {
            if (process.JobId <= 0 || ServiceLocator.Instance.JobService.GetJobProcess(process.JobId) != null)
            {
                process.JobId = GetNewProcessId();
            }
        }

        /// <summary>
        /// Checks a new process (a name; a source combines to a stored top process) and stores it
        /// as READY. Returns its id.
        /// </summary>
        private static int AddProcess(BaseJobProcess process)
        {
            if (string.IsNullOrWhiteSpace(process.JobName))
            {
                throw new ArgumentException("The process name can't be empty.");
            }
            if (process.CombineTo > 0)
            {
                BaseJobProcess top = ServiceLocator.Instance.JobService.GetJobProcess(process.CombineTo);
                if (top == null || top.CombineTo > 0 || top.JobType == ConstMgr.JobProcess.JOB_TYPE_SYNCHRONIZE)
                {
                    throw new ArgumentException(string.Format("The process [{0}] to combine to does not exist.", process.CombineTo));
                }
            }
            process.JobName = process.JobName.Trim();
            process.Status = ConstMgr.JobProcess.JOB_STATUS_READY;
            process.LastInfo = "";
            return ServiceLocator.Instance.JobService.AddJobProcess(ToRow(process));
        }

        /// <summary>
        /// Replaces a stored process of the given type with the one sent; its combining, deduping,
        /// schedule and status stay as stored.
        /// </summary>
        private static void UpdateProcess(BaseJobProcess process, string jobType)
        {
            BaseJobProcess stored = ServiceLocator.Instance.JobService.GetJobProcess(process.JobId);
            if (stored == null || stored.JobType != jobType)
            {
                throw new ArgumentException(string.Format("The process [{0}] does not exist.", process.JobId));
            }
            if (string.IsNullOrWhiteSpace(process.JobName))
            {
                throw new ArgumentException("The process name can't be empty.");
            }
            process.JobName = process.JobName.Trim();
            process.JobType = jobType;
            process.CombineTo = stored.CombineTo;
            process.ActivateDeduping = stored.ActivateDeduping;
            process.CombineDedupingKey = stored.CombineDedupingKey;
            process.SchId = stored.SchId;
            process.Status = stored.Status;
            process.LastInfo = stored.LastInfo;
            ServiceLocator.Instance.JobService.UpdateJobProcess(ToRow(process));
        }

        /// <summary>
        /// The stored process of one of the types, its row's fields and combine list over its data;
        /// null when there is none.
        /// </summary>
        private static T ReadProcess<T>(int jobId, string jobType) where T : BaseJobProcess
        {
            BaseJobProcess row = ServiceLocator.Instance.JobService.GetJobProcess(jobId);
            if (row == null || row.JobType != jobType)
            {
                return null;
            }
            T process = CommonUtil.JsonDeserialize<T>(row.ProcessData);
            process.JobId = row.JobId;
            process.JobName = row.JobName;
            process.JobType = row.JobType;
            process.CombineTo = row.CombineTo;
            process.ActivateDeduping = row.ActivateDeduping;
            process.CombineDedupingKey = row.CombineDedupingKey;
            process.SchId = row.SchId;
            process.Status = row.Status;
            process.LastInfo = row.LastInfo;
            process.UpdateTime = row.UpdateTime;
            process.CreateTime = row.CreateTime;
            process.CombineList = row.CombineTo > 0 ? new List<JobCombine>() : FindJobCombineList(jobId);
            process.ProcessData = row.ProcessData;
            return process;
        }

        /// <summary>
        /// The row the service keeps: the base fields, and the process (without its row-only
        /// fields) as JSON.
        /// </summary>
        private static BaseJobProcess ToRow(BaseJobProcess process)
        {
            process.ProcessData = null;
            process.CombineList = null;
            return new BaseJobProcess
            {
                JobId = process.JobId,
                JobName = process.JobName,
                JobType = process.JobType,
                CombineTo = process.CombineTo,
                ActivateDeduping = process.ActivateDeduping,
                CombineDedupingKey = process.CombineDedupingKey ?? "",
                SchId = process.SchId,
                Status = process.Status,
                LastInfo = process.LastInfo,
                ProcessData = CommonUtil.JsonSerializer(process)
            };
        }

        private static string DeleteProcessById(int jobId)
        {
            BaseJobProcess stored = ServiceLocator.Instance.JobService.GetJobProcess(jobId);
            if (stored == null)
            {
                return string.Format("The process [{0}] does not exist.", jobId);
            }
            List<int> ids = FindJobList().Where(p => p.JobId == jobId || (stored.CombineTo <= 0 && p.CombineTo == jobId)).Select(p => p.JobId).ToList();
            if (ids.Exists(IsRunningProcess))
            {
                return string.Format("The process [{0}] is running: cancel it first.", jobId);
            }
            ServiceLocator.Instance.JobService.DeleteJobProcess(jobId);
            return "";
        }

        /// <summary>
        /// The data of the first Normalize or NCM process that the test accepts, or null.
        /// </summary>
        private static JObject FindProcessData(Func<JObject, bool> test)
        {
            foreach (BaseJobProcess row in FindJobList())
            {
                if ((row.JobType == ConstMgr.JobProcess.JOB_TYPE_NORMALIZE || row.JobType == ConstMgr.JobProcess.JOB_TYPE_NCM)
                    && !string.IsNullOrEmpty(row.ProcessData))
                {
                    JObject data = JObject.Parse(row.ProcessData);
                    if (test(data))
                    {
                        return data;
                    }
                }
            }
            return null;
        }

        #endregion

        #region Config and task files

        private static SOLDERADiscCfgMgr GetDiscCfgMgr()
        {
            SOLDERADiscCfgMgr manager = new SOLDERADiscCfgMgr(File.ReadAllText(Path.Combine(ConfigFolder, "SOLDERADisc.json")));
            if (string.IsNullOrEmpty(manager.ConfigFolder) || !Directory.Exists(manager.ConfigFolder)
                || manager.ConfigFolder == AppDomain.CurrentDomain.BaseDirectory)
            {
                manager.ConfigFolder = ConfigFolder;
            }
            return manager;
        }

        private static TableCfgMgr GetTableCfgMgr()
        {
            return new TableCfgMgr(File.ReadAllText(Path.Combine(ConfigFolder, "TableCfg.json")));
        }

        /// <summary>
        /// The listed sources of one tool (the name before the comma of SHORT_NAME).
        /// </summary>
        private static List<ITDiscoverySource> GetDiscoverySources(string toolName)
        {
            return GetDiscCfgMgr().GetDiscoverySourceList().Where(s => ToolName(s.ShortName) == toolName).ToList();
        }

        private static string ToolName(string shortName)
        {
            string name = shortName ?? "";
            return name.IndexOf(',') < 0 ? name : name.Substring(0, name.IndexOf(','));
        }

        /// <summary>
        /// An extractor config: a listed config of the config folder, or a file on the server.
        /// </summary>
        private static TaskExtractorConfig ReadExtractorConfig(string configDataSource)
        {
            if (string.IsNullOrWhiteSpace(configDataSource))
            {
                throw new ArgumentException("No config file is given.");
            }
            SOLDERADiscCfgMgr manager = GetDiscCfgMgr();
            string listed = Path.Combine(manager.ConfigFolder, Path.GetFileName(configDataSource));
            string path = manager.GetNormalizeConfig(configDataSource) != null && File.Exists(listed) ? listed : configDataSource;
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(string.Format("The config file [{0}] does not exist.", configDataSource));
            }
            return TaskExtractorConfig.FromXML(File.ReadAllText(path));
        }

        /// <summary>
        /// App_Data/Tasks/{jobId}: the files the console keeps for one process.
        /// </summary>
        private static string JobFolder(int jobId)
        {
            string folder = Path.Combine(HostingEnvironment.MapPath("~/App_Data/Tasks"), jobId.ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string CopyToJobFolder(int jobId, string filePath)
        {
            string saved = Path.Combine(JobFolder(jobId), Path.GetFileName(filePath));
            File.Copy(filePath, saved, true);
            return saved;
        }

        private static string UpdateTaskZip(int jobId, string filePath, string sourceKey)
        {
            try
            {
                if (!ZipUtil.ListZipFileEntry(filePath).Contains("queries.txt"))
                {
                    return "The zip file holds no queries.txt.";
                }
                TaskExtractorConfig.FromXML(ZipUtil.GetEntry(filePath, "queries.txt"));
                string saved = CopyToJobFolder(jobId, filePath);
                BaseJobProcess row = ServiceLocator.Instance.JobService.GetJobProcess(jobId);
                if (row != null)
                {
                    JObject data = JObject.Parse(row.ProcessData);
                    JObject source = data[sourceKey] as JObject;
                    if (source == null || (string)source["DATABASE_TYPE"] != ConstMgr.JobProcess.DATABASE_TYPE_ZIP)
                    {
                        source = new JObject(new JProperty("DATABASE_TYPE", ConstMgr.JobProcess.DATABASE_TYPE_ZIP));
                    }
                    source["ZIP_FILE_PATH"] = saved;
                    data[sourceKey] = source;
                    if (data["DATASOURCE_TYPE"] != null)
                    {
                        data["DATASOURCE_TYPE"] = ConstMgr.JobProcess.DATA_MASHUP_SOURCETYPE_ZIP;
                    }
                    row.ProcessData = data.ToString(Newtonsoft.Json.Formatting.None);
                    ServiceLocator.Instance.JobService.UpdateJobProcess(row);
                }
                return Succ;
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// The library reads the CSV delimiters from the norm configuration file: the service's
        /// configuration is written to App_Data for it while no file is set.
        /// </summary>
        private static void EnsureNormConfigFile()
        {
            if (!string.IsNullOrWhiteSpace(NormConfig.cfgFile) && File.Exists(NormConfig.cfgFile))
            {
                return;
            }
            NormConfig.cfgFile = HostingEnvironment.MapPath("~/App_Data/Norm.Configuration.config");
            NormConfig.Save(ServiceLocator.Instance.ConfigurationService.GetNormConfig());
        }

        #endregion
    }
}
