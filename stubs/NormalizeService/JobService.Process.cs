// Stand-in for the Normalize service's job service, processes part: keeps the processes, their
// combine rows, and the inventories and tasks of their runs in the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.Normalize;
using torsatra.Common.DTO.Jober.Process;

namespace NormalizeService
{
    /// <summary>DIR/JobProcessId.json: the last process id handed out.</summary>
    public class ProcessIdCounter
    {
        public int LastId { get; set; }
    }

    public partial class JobService
    {
        public const string JobProcessFile = "JobProcess.json";
        public const string JobProcessIdFile = "JobProcessId.json";
        public const string JobCombineFile = "JobCombine.json";
        public const string JobInventoryFile = "JobInventory.json";
        public const string JobTaskFile = "JobTask.json";

        /// <summary>The catalog (SYNCHRONIZE) process's id; other processes count on from it.</summary>
        public const int CatalogJobId = 1;

        private static readonly object ProcessLock = new object();

        #region Processes

        /// <summary>
        /// A new installation holds the catalog (SYNCHRONIZE) process, which the console's home
        /// page shows beside the processes that users add.
        /// </summary>
        public static void EnsureCatalogProcess()
        {
            JobService jobs = new JobService();
            if (!jobs.FindJobList().Exists(p => p.JobType == "SYNCHRONIZE"))
            {
                CatalogProcess catalog = CatalogProcess.CreateEmpty();
                catalog.Status = "READY";
                catalog.ProcessData = torsatra.Common.Util.CommonUtil.JsonSerializer(catalog);
                jobs.AddJobProcess(catalog);
            }
        }

        public List<BaseJobProcess> FindJobList()
        {
            return Store.Data.Load<List<BaseJobProcess>>(JobProcessFile).OrderBy(p => p.JobId).ToList();
        }

        public BaseJobProcess GetJobProcess(int jobId)
        {
            return FindJobList().Find(p => p.JobId == jobId);
        }

        public int GetNewProcessId()
        {
            lock (ProcessLock)
            {
                return NextId(FindJobList());
            }
        }

        public int AddJobProcess(BaseJobProcess process)
        {
            if (process == null) throw new ArgumentNullException("process");
            lock (ProcessLock)
            {
                List<BaseJobProcess> list = FindJobList();
                if (process.JobType == "SYNCHRONIZE")
                {
                    BaseJobProcess catalog = list.Find(p => p.JobType == "SYNCHRONIZE");
                    if (catalog != null) return catalog.JobId;
                    process.JobId = CatalogJobId;
                }
                else if (process.JobId <= CatalogJobId || list.Exists(p => p.JobId == process.JobId)
                    || process.JobId > Store.Data.Load<ProcessIdCounter>(JobProcessIdFile).LastId)
                {
                    process.JobId = NextId(list);
                }
                if (process.CombineTo > 0 && !list.Exists(p => p.JobId == process.CombineTo && p.CombineTo <= 0))
                {
                    throw new ArgumentException(string.Format("The process [{0}] to combine to does not exist.", process.CombineTo));
                }
                DateTime now = DateTime.Now;
                process.CreateTime = now;
                process.UpdateTime = now;
                process.CombineList = null;
                if (process.CombineTo <= 0 && process.SchId <= 0) process.SchId = process.JobId;
                list.Add(process);
                Store.Data.Save(JobProcessFile, list);

                int topId = process.CombineTo > 0 ? process.CombineTo : process.JobId;
                Store.Data.Update<List<JobCombine>>(JobCombineFile, combines =>
                {
                    combines.Add(new JobCombine
                    {
                        Id = combines.Count == 0 ? 1 : combines.Max(c => c.Id) + 1,
                        JobId = topId,
                        CombineJobId = process.JobId,
                        CombineIndex = combines.Where(c => c.JobId == topId).Select(c => c.CombineIndex).DefaultIfEmpty(0).Max() + 1
                    });
                    return combines;
                });
                return process.JobId;
            }
        }

        public bool UpdateJobProcess(BaseJobProcess process)
        {
            if (process == null) throw new ArgumentNullException("process");
            lock (ProcessLock)
            {
                List<BaseJobProcess> list = FindJobList();
                BaseJobProcess stored = list.Find(p => p.JobId == process.JobId);
                if (stored == null) return false;
                stored.JobName = process.JobName;
                stored.ProcessData = process.ProcessData;
                stored.ActivateDeduping = process.ActivateDeduping;
                stored.CombineDedupingKey = process.CombineDedupingKey;
                if (process.SchId > 0) stored.SchId = process.SchId;
                stored.UpdateTime = DateTime.Now;
                Store.Data.Save(JobProcessFile, list);
                return true;
            }
        }

        public int DeleteJobProcess(int jobId)
        {
            lock (ProcessLock)
            {
                List<BaseJobProcess> list = FindJobList();
                BaseJobProcess stored = list.Find(p => p.JobId == jobId);
                if (stored == null) return 0;
                List<int> removed = list.Where(p => p.JobId == jobId || (stored.CombineTo <= 0 && p.CombineTo == jobId))
                    .Select(p => p.JobId).ToList();
                list.RemoveAll(p => removed.Contains(p.JobId));
                Store.Data.Save(JobProcessFile, list);
                Store.Data.Update<List<JobCombine>>(JobCombineFile, combines =>
                {
                    combines.RemoveAll(c => removed.Contains(c.JobId) || removed.Contains(c.CombineJobId));
                    int index = 1;
                    foreach (JobCombine c in combines.Where(c => c.JobId == stored.CombineTo).OrderBy(c => c.CombineIndex))
                    {
                        c.CombineIndex = index++;
                    }
                    return combines;
                });
                return removed.Count;
            }
        }

        /// <summary>
        /// The next free id after the last one handed out and every stored one; kept in the counter.
        /// </summary>
        private static int NextId(List<BaseJobProcess> list)
        {
            ProcessIdCounter counter = Store.Data.Load<ProcessIdCounter>(JobProcessIdFile);
            counter.LastId = Math.Max(Math.Max(counter.LastId, CatalogJobId), list.Select(p => p.JobId).DefaultIfEmpty(0).Max()) + 1;
            Store.Data.Save(JobProcessIdFile, counter);
            return counter.LastId;
        }

        #endregion

        #region Combining

        public List<JobCombine> FindJobCombineList(int jobId)
        {
            return Store.Data.Load<List<JobCombine>>(JobCombineFile)
                .Where(c => jobId <= 0 || c.JobId == jobId)
                .OrderBy(c => c.JobId).ThenBy(c => c.CombineIndex).ToList();
        }

        public void UpdateJobCombineList(int jobId, List<JobCombine> combineList, short activateDeduping, string dedupingKey)
        {
            lock (ProcessLock)
            {
                List<BaseJobProcess> list = FindJobList();
                BaseJobProcess top = list.Find(p => p.JobId == jobId && p.CombineTo <= 0);
                if (top == null) throw new ArgumentException(string.Format("The process [{0}] does not exist.", jobId));
                Store.Data.Update<List<JobCombine>>(JobCombineFile, combines =>
                {
                    foreach (JobCombine c in combines.Where(c => c.JobId == jobId))
                    {
                        JobCombine given = (combineList ?? new List<JobCombine>()).Find(g => g.CombineJobId == c.CombineJobId);
                        if (given != null) c.CombineIndex = given.CombineIndex;
                    }
                    return combines;
                });
                top.ActivateDeduping = activateDeduping;
                top.CombineDedupingKey = dedupingKey ?? "";
                Store.Data.Save(JobProcessFile, list);
            }
        }

        #endregion

        #region Inventories and tasks

        public List<JobInventory> FindInventoryList(Dictionary<string, string> condition)
        {
            return Store.Data.Load<List<JobInventory>>(JobInventoryFile)
                .Where(i => condition == null || condition.All(c => Matches(i, c.Key, c.Value)))
                .OrderBy(i => i.Id).ToList();
        }

        public List<JobTask> FindInventoryTaskList(int inventoryId)
        {
            return Store.Data.Load<List<JobTask>>(JobTaskFile).Where(t => t.InventoryId == inventoryId).OrderBy(t => t.Id).ToList();
        }

        public int RemoveJobInventorys(List<int> inventoryIds)
        {
            int removed = 0;
            Store.Data.Update<List<JobInventory>>(JobInventoryFile, list =>
            {
                removed = list.RemoveAll(i => inventoryIds.Contains(i.Id));
                return list;
            });
            Store.Data.Update<List<JobTask>>(JobTaskFile, list =>
            {
                list.RemoveAll(t => inventoryIds.Contains(t.InventoryId));
                return list;
            });
            return removed;
        }

        public int RemoveJobTasks(List<int> taskIds)
        {
            int removed = 0;
            Store.Data.Update<List<JobTask>>(JobTaskFile, list =>
            {
                removed = list.RemoveAll(t => taskIds.Contains(t.Id));
                return list;
            });
            return removed;
        }

        private static bool Matches(JobInventory inventory, string field, string value)
        {
            switch ((field ?? "").ToUpperInvariant())
            {
                case "ID": return inventory.Id.ToString() == value;
                case "JOB_ID": return inventory.JobId.ToString() == value;
                case "INVENTORY_NAME": return string.Equals(inventory.InventoryName, value, StringComparison.OrdinalIgnoreCase);
                case "STATUS": return string.Equals(inventory.Status, value, StringComparison.OrdinalIgnoreCase);
                default: throw new ArgumentException("Unknown inventory field: " + field);
            }
        }

        #endregion
    }
}
