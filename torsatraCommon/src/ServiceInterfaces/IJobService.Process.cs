using System.Collections.Generic;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.Normalize;
using torsatra.Common.DTO.Jober.Process;

namespace torsatra.Common.ServiceInterfaces
{
    /// <summary>
    /// The processes the Normalize service keeps: each one a BaseJobProcess row whose ProcessData
    /// holds the JSON of the whole process; the combine order of each top process; the inventories
    /// and tasks its runs made.
    /// </summary>
    public partial interface IJobService
    {
        #region Processes

        /// <summary>
        /// Every stored process, by id.
        /// </summary>
        List<BaseJobProcess> FindJobList();

        /// <summary>
        /// The stored process, or null when there is none with that id.
        /// </summary>
        BaseJobProcess GetJobProcess(int jobId);

        /// <summary>
        /// Reserves and returns the next process id.
        /// </summary>
        int GetNewProcessId();

        /// <summary>
        /// Stores a new process under its reserved id (a new one when it has none or the id is
        /// taken; the catalog process always gets 1, and there is one), gives a top process its own
        /// schedule id (SCH_ID = its id) and adds its row to the combine list of its top process
        /// (a top process is the first row of its own list). Returns the id.
        /// </summary>
        int AddJobProcess(BaseJobProcess process);

        /// <summary>
        /// Replaces the process's name, data and deduping settings and sets its UPDATE_TIME; false
        /// when it is not stored. Its type, status and combining stay.
        /// </summary>
        bool UpdateJobProcess(BaseJobProcess process);

        /// <summary>
        /// Removes the process with its combine rows, and a top process's sources with it. Returns
        /// how many processes were removed.
        /// </summary>
        int DeleteJobProcess(int jobId);

        #endregion

        #region Combining

        /// <summary>
        /// The combine rows of the top process by index; every row when jobId is 0 or less.
        /// </summary>
        List<JobCombine> FindJobCombineList(int jobId);

        /// <summary>
        /// Sets the indexes of the top process's combine rows (rows of other processes are left
        /// out) and its deduping settings.
        /// </summary>
        void UpdateJobCombineList(int jobId, List<JobCombine> combineList, short activateDeduping, string dedupingKey);

        #endregion

        #region Inventories and tasks

        /// <summary>
        /// The inventories whose fields (ID, JOB_ID, INVENTORY_NAME, STATUS) match every condition.
        /// </summary>
        List<JobInventory> FindInventoryList(Dictionary<string, string> condition);

        /// <summary>
        /// The tasks of an inventory.
        /// </summary>
        List<JobTask> FindInventoryTaskList(int inventoryId);

        /// <summary>
        /// Removes the inventories with their tasks; returns how many inventories were removed.
        /// </summary>
        int RemoveJobInventorys(List<int> inventoryIds);

        /// <summary>
        /// Removes the tasks; returns how many were removed.
        /// </summary>
        int RemoveJobTasks(List<int> taskIds);

        #endregion
    }
}
