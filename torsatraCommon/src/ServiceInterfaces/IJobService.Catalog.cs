using System.Collections.Generic;
using torsatra.Common.DTO.Jober.Normalize;

namespace torsatra.Common.ServiceInterfaces
{
    /// <summary>
    /// The files the Normalize service keeps for the catalog synchronization (FILE_TYPE from
    /// ConstMgr.JobProcess.SYS_FILE_TYPE_*: CATALOG, UPDATE_FILE, UNMATCH): downloaded catalog
    /// packages and update sets, and the unmatched data that normalize runs leave. Each file sits
    /// in the service's folder of its type and job; FILE_PATH is its full path on the service's
    /// host (the console's host).
    /// </summary>
    public partial interface IJobService
    {
        /// <summary>
        /// Copies the file at sourcePath into the service's files of that type for the job (the
        /// file of the same name is replaced) and records it with status CREATED and the given JSON
        /// data. Returns the record.
        /// </summary>
        SysFiles AddSysFile(string fileType, int jobId, string sourcePath, string jsonData);

        /// <summary>
        /// The files of that type (of that job only when jobId > 0), newest first.
        /// </summary>
        List<SysFiles> FindSysFiles(string fileType, int jobId);

        /// <summary>
        /// Sets the status of the files of that type with that file name (every job); returns how
        /// many were changed.
        /// </summary>
        int UpdateSysFileStatus(string fileType, string fileName, string status);

        /// <summary>
        /// Deletes the files of that type with that file name (every job) and their records;
        /// returns how many were deleted.
        /// </summary>
        int DeleteSysFile(string fileType, string fileName);
    }
}
