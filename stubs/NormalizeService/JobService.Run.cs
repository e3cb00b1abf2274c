// Stand-in for the Normalize service's job service, runs part: records run requests (the process's
// status, an activity and a flow-log line; nothing is normalized), keeps the processes' schedules, and reads the
// statistics and result files that the Normalize engine would write into the data folder
// (DIR/Statistics/<inventory id>.json, DIR/Results/<inventory id>/<file>).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using torsatra.Common.DTO.Jober.Flow;
using torsatra.Common.DTO.Jober.Normalize;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.DTO.Jober.Schedule;

namespace NormalizeService
{
    public partial class JobService
    {
        public const string JobScheduleFile = "JobSchedule.json";
        public const string FlowNodeFile = "FlowNode.json";
        public const string FlowLogFile = "FlowLog.json";
        public const string StatisticsFolder = "Statistics";
        public const string ResultsFolder = "Results";

        /// <summary>Statuses of a run (and its process) that has not ended yet (READY: a process that can run).</summary>
        private static readonly string[] OpenStatuses = { "RUNNING", "RETRY", "CONTINUE", "CANCELING" };

        private static readonly object ScheduleLock = new object();

        #region Runs

        public int AddRunProcessIMD(int jobId)
        {
            return QueueRun(jobId, "BASE", "CHECK_LICENSE", "Run requested.");
        }

        public void CancelProcessIMD(int jobId)
        {
            lock (ProcessLock)
            {
                List<BaseJobProcess> processes = FindJobList();
                BaseJobProcess process = FindProcess(processes, jobId);
                List<FlowNode> nodes = Store.Data.Load<List<FlowNode>>(FlowNodeFile);
                FlowNode node = nodes.Where(n => n.JobId == jobId && IsOpen(n.Status)).OrderByDescending(n => n.Id).FirstOrDefault();
                if (node == null)
                {
                    throw new InvalidOperationException(string.Format("The process [{0}] has no run to cancel.", jobId));
                }
                // Nothing runs here, so the run ends at once instead of passing through CANCELING.
                DateTime now = DateTime.Now;
                const string info = "Run cancelled by request.";
                node.Status = "CANCEL";
                node.LastInfo = info;
                node.FinishTime = now;
                node.UpdateTime = now;
                Store.Data.Save(FlowNodeFile, nodes);
                AddFlowLog(node, info);
                SetStatus(processes, process, "CANCEL", info);
            }
        }

        public int AddSynOfflineJob(int jobId)
        {
            return QueueRun(jobId, "BASE", "CHECK_LICENSE", "Manual synchronization requested.");
        }

        public int OfflineSynchronization(string filePath, string netUserName, string netPassword)
        {
            BaseJobProcess catalog = FindJobList().Find(p => p.JobType == "SYNCHRONIZE");
            if (catalog == null)
            {
                throw new InvalidOperationException("There is no catalog process.");
            }
            // The file and account go into the run's data, not into its (displayed) log line.
            string data = Newtonsoft.Json.JsonConvert.SerializeObject(new { FILE_PATH = filePath, NET_USER_NAME = netUserName });
            if (QueueRun(catalog.JobId, "BASE", "CHECK_LICENSE", "Offline synchronization requested.", data) == 0)
            {
                throw new InvalidOperationException("The catalog synchronization is already running.");
            }
            return catalog.JobId;
        }

        public void RetryProcessByStep(int jobId, string step)
        {
            if (QueueRun(jobId, "RETRY", step, string.Format("Retry requested from step {0}.", step)) == 0)
            {
                throw new InvalidOperationException(string.Format("The process [{0}] is already running.", jobId));
            }
        }

        public void ResetAnalyzeSync()
        {
            // The engine's record of loaded results is not had here: the request is logged (node 0).
            AddFlowLog(new FlowNode(), "Analyze synchronization reset.");
        }

        /// <summary>
        /// Records a run of the process: a new activity (flow node), its first log line, and the
        /// process's status, both RUNNING (the engine that would run it is not had). Returns the
        /// activity's id, or 0 when a run is still open.
        /// </summary>
        private int QueueRun(int jobId, string execType, string step, string info, string nodeData = "")
        {
            lock (ProcessLock)
            {
                List<BaseJobProcess> processes = FindJobList();
                BaseJobProcess process = FindProcess(processes, jobId);
                List<FlowNode> nodes = Store.Data.Load<List<FlowNode>>(FlowNodeFile);
                if (IsOpen(process.Status) || nodes.Exists(n => n.JobId == jobId && IsOpen(n.Status)))
                {
                    return 0;
                }
                DateTime now = DateTime.Now;
                FlowNode node = FlowNode.CreateEmpty();
                node.Id = nodes.Count == 0 ? 1 : nodes.Max(n => n.Id) + 1;
                node.JobId = jobId;
                node.SchId = process.SchId;
                node.NodeName = process.JobName;
                node.NodeStep = step;
                node.ExecType = execType;
                node.NodeType = "FLOW";
                node.Status = "RUNNING";
                node.LastInfo = info;
                node.NodeData = nodeData;
                node.StartTime = now;
                node.UpdateTime = now;
                node.CreateTime = now;
                nodes.Add(node);
                Store.Data.Save(FlowNodeFile, nodes);
                AddFlowLog(node, info);
                SetStatus(processes, process, "RUNNING", info);
                return node.Id;
            }
        }

        private static BaseJobProcess FindProcess(List<BaseJobProcess> processes, int jobId)
        {
            BaseJobProcess process = processes.Find(p => p.JobId == jobId);
            if (process == null)
            {
                throw new ArgumentException(string.Format("The process [{0}] does not exist.", jobId));
            }
            return process;
        }

        private static bool IsOpen(string status)
        {
            return OpenStatuses.Contains(status ?? "");
        }

        private static void SetStatus(List<BaseJobProcess> processes, BaseJobProcess process, string status, string info)
        {
            process.Status = status;
            process.LastInfo = info;
            process.UpdateTime = DateTime.Now;
            Store.Data.Save(JobProcessFile, processes);
        }

        private static void AddFlowLog(FlowNode node, string info)
        {
            Store.Data.Update<List<FlowLog>>(FlowLogFile, logs =>
            {
                logs.Add(new FlowLog
                {
                    Id = logs.Count == 0 ? 1 : logs.Max(l => l.Id) + 1,
                    NodeId = node.Id,
                    TriggerNodeId = node.Id,
                    JobId = node.JobId,
                    SchId = node.SchId,
                    LogInfo = info,
                    CreateTime = DateTime.Now
                });
                return logs;
            });
        }

        #endregion

        #region Schedules

        public JobSchedule GetJobSchedule(int schId)
        {
            return FindJobScheduleList().Find(s => s.SchId == schId);
        }

        public List<JobSchedule> FindJobScheduleList()
        {
            lock (ScheduleLock)
            {
                return LoadSchedules().OrderBy(s => s.SchId).ToList();
            }
        }

        public void UpdateSchedule(JobSchedule jobSchedule)
        {
            if (jobSchedule == null) throw new ArgumentNullException("jobSchedule");
            ChangeSchedule(jobSchedule.SchId, stored =>
            {
                stored.IsEnable = jobSchedule.IsEnable;
                stored.SchType = jobSchedule.SchType;
                stored.NSchedule = jobSchedule.NSchedule;
                stored.UpdateTime = jobSchedule.UpdateTime == default(DateTime) ? DateTime.Now : jobSchedule.UpdateTime;
            });
        }

        public void EnableSchedule(int schId, bool isEnable)
        {
            ChangeSchedule(schId, stored =>
            {
                stored.IsEnable = isEnable ? 1 : 0;
                stored.UpdateTime = DateTime.Now;
            });
        }

        private void ChangeSchedule(int schId, Action<JobSchedule> change)
        {
            lock (ScheduleLock)
            {
                List<JobSchedule> list = LoadSchedules();
                JobSchedule stored = list.Find(s => s.SchId == schId);
                if (stored == null)
                {
                    throw new ArgumentException(string.Format("The schedule [{0}] does not exist.", schId));
                }
                change(stored);
                Store.Data.Save(JobScheduleFile, list);
            }
        }

        /// <summary>
        /// The stored schedules, after giving each process whose schedule (SchId) is not stored yet
        /// the default one (simple, every 30 days, off, changed when the process was made).
        /// </summary>
        private List<JobSchedule> LoadSchedules()
        {
            List<JobSchedule> list = Store.Data.Load<List<JobSchedule>>(JobScheduleFile);
            bool added = false;
            foreach (BaseJobProcess process in FindJobList().Where(p => p.SchId > 0))
            {
                if (list.Exists(s => s.SchId == process.SchId)) continue;
                JobSchedule schedule = JobSchedule.CreateEmpty();
                schedule.SchId = process.SchId;
                schedule.CreateTime = process.CreateTime;
                schedule.UpdateTime = process.CreateTime;
                list.Add(schedule);
                added = true;
            }
            if (added)
            {
                Store.Data.Save(JobScheduleFile, list);
            }
            return list;
        }

        #endregion

        #region Activity, logs, results

        public List<FlowNode> FindActivityList(int limit)
        {
            IEnumerable<FlowNode> runs = Store.Data.Load<List<FlowNode>>(FlowNodeFile)
                .Where(n => n.NodeType == "FLOW").OrderByDescending(n => n.Id);
            return (limit > 0 ? runs.Take(limit) : runs).ToList();
        }

        public List<FlowLog> FindFlowLogList(int nodeId)
        {
            return Store.Data.Load<List<FlowLog>>(FlowLogFile).Where(l => l.NodeId == nodeId).OrderBy(l => l.Id).ToList();
        }

        public List<JobTask> FindJobSuccTaskList()
        {
            return Store.Data.Load<List<JobTask>>(JobTaskFile)
                .Where(t => t.Status == "COMPLETE" && t.DelFlag != "CLEAR")
                .OrderByDescending(t => t.CreateTime).ThenByDescending(t => t.Id).ToList();
        }

        public string ReadStatisticsFile(int invId)
        {
            string path = Path.Combine(Store.Data.PathOf(StatisticsFolder), invId + ".json");
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
        }

        public string GetLastTaskResultByInvId(int invId)
        {
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(Store.Data.PathOf(ResultsFolder), invId.ToString()));
            if (invId <= 0 || !dir.Exists) return "";
            FileInfo newest = dir.GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).ThenBy(f => f.Name).FirstOrDefault();
            return newest == null ? "" : newest.FullName;
        }

        #endregion
    }
}
