using System.Collections.Generic;
using torsatra.Common.DTO.Jober.Flow;
using torsatra.Common.DTO.Jober.Normalize;
using torsatra.Common.DTO.Jober.Schedule;

namespace torsatra.Common.ServiceInterfaces
{
    /// <summary>
    /// What the Normalize service holds for runs, schedules, activity, tasks and their files.
    /// </summary>
    public partial interface IJobService
    {
        #region Runs

        /// <summary>
        /// Queues a run of the process now; returns the new activity's id, or 0 when the process
        /// already has a run that has not ended (nothing is queued then).
        /// </summary>
        int AddRunProcessIMD(int jobId);

        /// <summary>
        /// Asks the process's open run to stop; throws when the process has no run that has not ended.
        /// </summary>
        void CancelProcessIMD(int jobId);

        /// <summary>
        /// Queues a catalog synchronization of the process now; returns the new activity's id, or 0
        /// when it already has a run that has not ended.
        /// </summary>
        int AddSynOfflineJob(int jobId);

        /// <summary>
        /// Queues a synchronization of the catalog process from the catalog file at filePath (read
        /// with the given network account; password encrypted); returns the catalog process's id.
        /// </summary>
        int OfflineSynchronization(string filePath, string netUserName, string netPassword);

        /// <summary>
        /// Queues a run of the process that starts at the given step (a ConstMgr.JobProcess STEPS_ code).
        /// </summary>
        void RetryProcessByStep(int jobId, string step);

        /// <summary>
        /// Forgets which results were loaded into Analyze, so that the next loads take them all again.
        /// </summary>
        void ResetAnalyzeSync();

        #endregion

        #region Schedules

        /// <summary>
        /// The stored schedule, or null.
        /// </summary>
        JobSchedule GetJobSchedule(int schId);

        List<JobSchedule> FindJobScheduleList();

        /// <summary>
        /// Replaces the stored schedule of the same id (its creation and last run times are kept);
        /// throws when there is none.
        /// </summary>
        void UpdateSchedule(JobSchedule jobSchedule);

        /// <summary>
        /// Turns the schedule on or off (its update time becomes now); throws when there is none.
        /// </summary>
        void EnableSchedule(int schId, bool isEnable);

        #endregion

        #region Activity, logs, results

        /// <summary>
        /// The runs (flow nodes of type FLOW), newest first; at most limit of them when limit &gt; 0.
        /// </summary>
        List<FlowNode> FindActivityList(int limit);

        /// <summary>
        /// The log lines of one run, oldest first.
        /// </summary>
        List<FlowLog> FindFlowLogList(int nodeId);

        /// <summary>
        /// The tasks that ended well (status COMPLETE, not cleared), newest first.
        /// </summary>
        List<JobTask> FindJobSuccTaskList();

        /// <summary>
        /// The text of the statistics file the engine wrote for the inventory; "" when there is none.
        /// </summary>
        string ReadStatisticsFile(int invId);

        /// <summary>
        /// The full path of the newest result file the engine wrote for the inventory; "" when none.
        /// </summary>
        string GetLastTaskResultByInvId(int invId);

        #endregion
    }
}
