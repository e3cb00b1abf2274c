// Stand-in for the Normalize service's files of the catalog synchronization (IJobService.Catalog):
// each file sits in DIR/files/<TYPE>/<jobId>/ and has a record in DIR/SysFiles.json. Files that a
// normalize run leaves there (unmatched data) get their record when first listed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torsatra.Common.DTO.Jober.Normalize;

namespace NormalizeService
{
    public partial class JobService
    {
        public const string SysFilesFile = "SysFiles.json";
        public const string FilesFolder = "files";

        public SysFiles AddSysFile(string fileType, int jobId, string sourcePath, string jsonData)
        {
            string name = Path.GetFileName(sourcePath ?? "");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The file name is empty.");
            if (!File.Exists(sourcePath)) throw new FileNotFoundException("No such file: " + sourcePath, sourcePath);
            string dir = Path.Combine(TypeFolder(fileType), Math.Max(0, jobId).ToString());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            if (!string.Equals(Path.GetFullPath(sourcePath), path, StringComparison.Ordinal))
            {
                File.Copy(sourcePath, path, true);
            }
            SysFiles added = null;
            Store.Data.Update<List<SysFiles>>(SysFilesFile, list =>
            {
                list.RemoveAll(f => f.FilePath == path);
                added = NewRecord(list, fileType, jobId, path);
                added.FileJsonData = jsonData;
                list.Add(added);
                return list;
            });
            return added;
        }

        public List<SysFiles> FindSysFiles(string fileType, int jobId)
        {
            List<SysFiles> found = null;
            Store.Data.Update<List<SysFiles>>(SysFilesFile, list =>
            {
                // Records whose file is gone are dropped; files without a record get one.
                list.RemoveAll(f => !File.Exists(f.FilePath));
                string root = TypeFolder(fileType);
                if (Directory.Exists(root))
                {
                    foreach (string jobDir in Directory.GetDirectories(root))
                    {
                        int id;
                        if (!int.TryParse(Path.GetFileName(jobDir), out id)) continue;
                        foreach (string path in Directory.GetFiles(jobDir))
                        {
                            if (!list.Any(f => f.FilePath == path)) list.Add(NewRecord(list, fileType, id, path));
                        }
                    }
                }
                found = list.Where(f => f.FileType == fileType && (jobId <= 0 || f.ReserveInt1 == jobId))
                    .OrderByDescending(f => f.UpdateTime).ThenByDescending(f => f.Id).ToList();
                return list;
            });
            return found;
        }

        public int UpdateSysFileStatus(string fileType, string fileName, string status)
        {
            int count = 0;
            Store.Data.Update<List<SysFiles>>(SysFilesFile, list =>
            {
                foreach (SysFiles f in list.Where(f => f.FileType == fileType && f.FileName == fileName))
                {
                    f.Status = status;
                    f.UpdateTime = DateTime.Now;
                    count++;
                }
                return list;
            });
            return count;
        }

        public int DeleteSysFile(string fileType, string fileName)
        {
            var gone = FindSysFiles(fileType, 0).Where(f => f.FileName == fileName).ToList();
            foreach (SysFiles f in gone)
            {
                File.Delete(f.FilePath);
            }
            Store.Data.Update<List<SysFiles>>(SysFilesFile, list =>
            {
                list.RemoveAll(f => f.FileType == fileType && f.FileName == fileName);
                return list;
            });
            return gone.Count;
        }

        private static string TypeFolder(string fileType)
        {
            if (string.IsNullOrEmpty(fileType) || fileType.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || fileType.StartsWith("."))
            {
                throw new ArgumentException("Not a file type: " + fileType);
            }
            return Store.Data.PathOf(Path.Combine(FilesFolder, fileType));
        }

        private static SysFiles NewRecord(List<SysFiles> list, string fileType, int jobId, string path)
        {
            DateTime now = DateTime.Now;
            return new SysFiles
            {
                Id = list.Count == 0 ? 1 : list.Max(f => f.Id) + 1,
                FileName = Path.GetFileName(path),
                FilePath = path,
                FileType = fileType,
                Status = "CREATED",
                ReserveInt1 = jobId,
                ReserveInt2 = (int)Math.Min(int.MaxValue, new FileInfo(path).Length),
                CreateTime = now,
                UpdateTime = now
            };
        }
    }
}
