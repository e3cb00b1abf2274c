using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using torsatra.Common.Const;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.Flow;
using torsatra.Common.DTO.Jober.Normalize;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.Model;
using torsatra.Common.Util;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// Runs of the processes, their activity and flow logs, and the statistics and result files
    /// their tasks leave.
    /// </summary>
    public static partial class JobBLL
    {
        #region Runs

        /// <summary>
        /// Asks the service to run the process now. Returns the new activity's id, or 0 when the
        /// process is still running (nothing is started then).
        /// </summary>
        public static int AddRunProcessIMD(int jobId)
        {
            return ServiceLocator.Instance.JobService.AddRunProcessIMD(CheckJobId(jobId));
        }

        /// <summary>
        /// Asks the service to stop the process's run; throws when it has none.
        /// </summary>
        public static void CancelProcessIMD(int jobId)
        {
            ServiceLocator.Instance.JobService.CancelProcessIMD(CheckJobId(jobId));
        }

        /// <summary>
        /// Asks the service to synchronize the catalog through the process now (manually, or to apply
        /// a downloaded update). Returns the new activity's id, or 0 when it is still running.
        /// </summary>
        public static int AddSynOfflineJob(int jobId)
        {
            return ServiceLocator.Instance.JobService.AddSynOfflineJob(CheckJobId(jobId));
        }

        /// <summary>
        /// Asks the service to synchronize the catalog from a catalog file on a server path (with
        /// the network account given, if any; the password travels encrypted). Returns the catalog
        /// process's id.
        /// </summary>
        public static int OfflineSynchronization(string filePath, string netUserName, string netPassword)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("The catalog file path can't be empty.");
            }
            return ServiceLocator.Instance.JobService.OfflineSynchronization(filePath.Trim(), netUserName ?? "",
                EncryptUtil.SafeEncode(netPassword));
        }

        /// <summary>
        /// Asks the service to run the process again from a step (a STEPS_NORMALIZE or STEPS_SYNC code
        /// of ConstMgr.JobProcess, e.g. LOAD_ANALYZE); throws for an unknown step or a running process.
        /// </summary>
        public static void RetryProcessByStep(int jobId, string step)
        {
            ConstMgr.JobProcess steps = ConstMgr.JobProcess.Instance;
            if (!steps.MaskKeysByAsKey(ConstMgr.JobProcess.AS_STEPS_NORMALIZE).Contains(step)
                && !steps.MaskKeysByAsKey(ConstMgr.JobProcess.AS_STEPS_SYNC).Contains(step))
            {
                throw new ArgumentException(string.Format("Unknown process step [{0}].", step));
            }
            ServiceLocator.Instance.JobService.RetryProcessByStep(CheckJobId(jobId), step);
        }

        /// <summary>
        /// Makes the service forget which results were loaded into Analyze.
        /// </summary>
        public static void ResetAnalyzeSync()
        {
            ServiceLocator.Instance.JobService.ResetAnalyzeSync();
        }

        private static int CheckJobId(int jobId)
        {
            if (jobId <= 0)
            {
                throw new ArgumentException(string.Format("The process id [{0}] is not valid.", jobId));
            }
            return jobId;
        }

        #endregion

        #region Activity and logs

        /// <summary>
        /// Every run, newest first, as the JSON of a table (one row a run: ID, JOB_ID, SCH_ID,
        /// JOB_NAME, NODE_STEP, STEP_NAME, EXEC_TYPE, STATUS, LAST_INFO, START_TIME, FINISH_TIME,
        /// CREATE_TIME).
        /// </summary>
        public static string FindJsonActivityList()
        {
            return FindJsonActivityList(0);
        }

        /// <summary>
        /// The newest runs (all of them when limit is 0 or less), as FindJsonActivityList() gives them.
        /// </summary>
        public static string FindJsonActivityList(int limit)
        {
            DataTable table = new DataTable("ACTIVITY");
            foreach (string column in new[] { "ID", "JOB_ID", "SCH_ID" })
            {
                table.Columns.Add(column, typeof(int));
            }
            foreach (string column in new[] { "JOB_NAME", "NODE_STEP", "STEP_NAME", "EXEC_TYPE", "STATUS", "LAST_INFO" })
            {
                table.Columns.Add(column, typeof(string));
            }
            foreach (string column in new[] { "START_TIME", "FINISH_TIME", "CREATE_TIME" })
            {
                table.Columns.Add(column, typeof(DateTime));
            }
            foreach (FlowNode node in ServiceLocator.Instance.JobService.FindActivityList(limit))
            {
                table.Rows.Add(node.Id, node.JobId, node.SchId, node.NodeName, node.NodeStep, GetStepName(node.NodeStep),
                    node.ExecType, node.Status, node.LastInfo, TimeOrNull(node.StartTime), TimeOrNull(node.FinishTime),
                    TimeOrNull(node.CreateTime));
            }
            return CommonUtil.DataTableToJson(table);
        }

        /// <summary>
        /// The log lines of one run (nodeId: the activity's ID), oldest first; none for an id that
        /// is not a positive number.
        /// </summary>
        public static List<FlowLog> FindFlowLogList(string nodeId)
        {
            int id = CommonUtil.GetObjTranNull<int>(nodeId);
            if (id <= 0)
            {
                return new List<FlowLog>();
            }
            return ServiceLocator.Instance.JobService.FindFlowLogList(id);
        }

        /// <summary>
        /// The log lines after logId of the process's latest run, as JSON (a list of FlowLog); "[]"
        /// when it has never run.
        /// </summary>
        public static string FindJsonFlowLogByJobId(int jobId, int logId)
        {
            FlowNode latest = ServiceLocator.Instance.JobService.FindActivityList(0).Find(n => n.JobId == jobId);
            List<FlowLog> logs = latest == null ? new List<FlowLog>()
                : ServiceLocator.Instance.JobService.FindFlowLogList(latest.Id).FindAll(l => l.Id > logId);
            return CommonUtil.JsonSerializer(logs);
        }

        /// <summary>
        /// A plain-text report to send with an issue: the versions, and the latest runs with their
        /// log lines.
        /// </summary>
        public static string GetDiagnosticData(string issueArg)
        {
            StringBuilder report = new StringBuilder();
            report.AppendLine("Issue: " + (issueArg ?? ""));
            report.AppendLine("Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            report.AppendLine("Normalize version: " + GetNormalizeVersion());
            report.AppendLine("Technopedia version: " + GetTechnopediaVersion());
            foreach (FlowNode node in ServiceLocator.Instance.JobService.FindActivityList(5))
            {
                report.AppendLine();
                report.AppendLine(string.Format("Run {0} of process {1} [{2}]: {3}, step {4}, started {5:yyyy-MM-dd HH:mm:ss}",
                    node.Id, node.JobId, node.NodeName, node.Status, node.NodeStep, node.StartTime));
                foreach (FlowLog log in ServiceLocator.Instance.JobService.FindFlowLogList(node.Id))
                {
                    report.AppendLine(string.Format("  {0:yyyy-MM-dd HH:mm:ss} {1}", log.CreateTime, log.LogInfo));
                }
            }
            return report.ToString();
        }

        private static string GetStepName(string step)
        {
            ConstMgr.JobProcess consts = ConstMgr.JobProcess.Instance;
            string name = consts.ValueOfKey(ConstMgr.JobProcess.AS_STEPS_NORMALIZE, step);
            return name != step ? name : consts.ValueOfKey(ConstMgr.JobProcess.AS_STEPS_SYNC, step);
        }

        private static object TimeOrNull(DateTime time)
        {
            return time == DateTime.MinValue ? (object)DBNull.Value : time;
        }

        #endregion

        #region Tasks, statistics and results

        /// <summary>
        /// The tasks that ended well, newest first (so the first one of a process is its latest).
        /// </summary>
        public static List<JobTask> FindJobSuccTaskList()
        {
            return ServiceLocator.Instance.JobService.FindJobSuccTaskList();
        }

        /// <summary>
        /// The JSON text of the inventory's statistics (a DataItem: EXTRACTION, NORMPROCESS, STATS,
        /// MFGRPT, SWRPT, HWRPT, each value JSON text); "" when the engine wrote none.
        /// </summary>
        public static string ReadStatisticsFile(int invId)
        {
            return invId <= 0 ? "" : ServiceLocator.Instance.JobService.ReadStatisticsFile(invId);
        }

        /// <summary>
        /// The statistics of the process's latest task that ended well: JOB_ID, INVENTORY_ID,
        /// CREATE_TIME, EXTRACTION, NORMPROCESS, STATS; empty when there is none.
        /// </summary>
        public static Dictionary<string, object> GetStatsByJobId(int jobId)
        {
            Dictionary<string, object> stats = new Dictionary<string, object>();
            JobTask task = FindJobSuccTaskList().Find(t => t.JobId == jobId);
            DataItem data = task == null ? null : CommonUtil.JsonDeserialize<DataItem>(ReadStatisticsFile(task.InventoryId));
            if (data != null)
            {
                stats["JOB_ID"] = jobId;
                stats["INVENTORY_ID"] = task.InventoryId;
                stats["CREATE_TIME"] = task.CreateTime;
                stats[ConstMgr.JobProcess.STATS_EXTRACTION] = CommonUtil.JsonDeserialize<Extraction>(data.GetValByKey<string>(ConstMgr.JobProcess.STATS_EXTRACTION));
                stats[ConstMgr.JobProcess.STATS_NORMPROCESS] = CommonUtil.JsonDeserialize<NormProcess>(data.GetValByKey<string>(ConstMgr.JobProcess.STATS_NORMPROCESS));
                stats[ConstMgr.JobProcess.STATS_STATISTICS] = CommonUtil.JsonDeserialize<Statistics>(data.GetValByKey<string>(ConstMgr.JobProcess.STATS_STATISTICS));
            }
            return stats;
        }

        /// <summary>
        /// The result files of the process's tasks that ended well, newest first (ReserveInt1 holds
        /// the inventory id).
        /// </summary>
        public static List<SysFiles> GetResultsByJobId(int jobId)
        {
            List<SysFiles> results = new List<SysFiles>();
            foreach (JobTask task in FindJobSuccTaskList().FindAll(t => t.JobId == jobId))
            {
                string path = GetLastTaskResultByInvId(task.InventoryId);
                if (string.IsNullOrEmpty(path) || results.Exists(r => r.FilePath == path))
                {
                    continue;
                }
                results.Add(new SysFiles
                {
                    Id = task.Id,
                    FileName = Path.GetFileName(path),
                    FilePath = path,
                    FileType = ConstMgr.JobProcess.SYS_FILE_TYPE_RESULT,
                    Status = ConstMgr.JobProcess.SYS_FILE_STATUS_CREATED,
                    ReserveInt1 = task.InventoryId,
                    CreateTime = task.CreateTime,
                    UpdateTime = task.CreateTime
                });
            }
            return results;
        }

        /// <summary>
        /// The full path of the result file of the process's latest task that ended well; "" when
        /// there is none.
        /// </summary>
        public static string GetLastTaskResultByJobId(int jobId)
        {
            JobTask task = jobId <= 0 ? null : FindJobSuccTaskList().Find(t => t.JobId == jobId);
            return task == null ? "" : GetLastTaskResultByInvId(task.InventoryId);
        }

        /// <summary>
        /// The full path of the inventory's newest result file; "" when there is none.
        /// </summary>
        public static string GetLastTaskResultByInvId(int invId)
        {
            return invId <= 0 ? "" : ServiceLocator.Instance.JobService.GetLastTaskResultByInvId(invId);
        }

        /// <summary>
        /// Whether the process exports its results to the PowerPivot workbook (normalize, NCM and
        /// purchase-order processes can). Without a process: whether any process does.
        /// </summary>
        public static bool IsAutoExportExcel(BaseJobProcess process)
        {
            if (process == null)
            {
                return ServiceLocator.Instance.JobService.FindJobList().Exists(ExportsExcel);
            }
            return ExportsExcel(process);
        }

        private static bool ExportsExcel(BaseJobProcess process)
        {
            OutputFormatCfg output = null;
            switch (process.JobType)
            {
                case ConstMgr.JobProcess.JOB_TYPE_NORMALIZE:
                    NormalizeProcess normalize = CommonUtil.JsonDeserialize<NormalizeProcess>(process.ProcessData);
                    output = normalize == null ? null : normalize.OutputFormat;
                    break;
                case ConstMgr.JobProcess.JOB_TYPE_NCM:
                    NCMProcess ncm = CommonUtil.JsonDeserialize<NCMProcess>(process.ProcessData);
                    output = ncm == null ? null : ncm.OutputFormat;
                    break;
                case ConstMgr.JobProcess.JOB_TYPE_PO:
                    POProcess po = CommonUtil.JsonDeserialize<POProcess>(process.ProcessData);
                    output = po == null ? null : po.OutputFormat;
                    break;
            }
            return output != null && output.CheckedAutoExportExcel != 0;
        }

        /// <summary>
        /// Copies a result file into the folder it is served from (the engine's file stays, so it
        /// can be downloaded again); nothing happens when the file does not exist.
        /// </summary>
        public static void MoveResultFile(string sourceFile, string destDir)
        {
            if (string.IsNullOrEmpty(sourceFile) || !File.Exists(sourceFile))
            {
                return;
            }
            Directory.CreateDirectory(destDir);
            File.Copy(sourceFile, Path.Combine(destDir, Path.GetFileName(sourceFile)), true);
        }

        #endregion

        #region Tracking

        /// <summary>
        /// Records an operation of the user (oprType: a ConstMgr.UserTrack OPR_TYPE code) with its
        /// display name; returns the entry's id.
        /// </summary>
        public static int AddOperatingrTrack(string userName, string oprType)
        {
            if (string.IsNullOrEmpty(oprType))
            {
                throw new ArgumentException("The operation type can't be empty.");
            }
            return AddTracking(userName, oprType, ConstMgr.UserTrack.Instance.ValueOfKey(ConstMgr.UserTrack.AS_OPR_TYPE, oprType));
        }

        #endregion
    }
}
