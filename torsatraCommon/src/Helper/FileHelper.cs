/*
 * Static file-system helpers: existence checks over lists of paths, deletion, file creation,
 * copying with a check before and after, reading embedded resources, and adding Write and Modify
 * allow rules to a directory's ACL. CopyAndReplaceFile relies on the overload of IsFiles that
 * splits paths into found and missing lists, and CreateDirectory relies on IsDirectories. No state
 * is shared, so any method can be called on its own in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;

namespace torsatra.Common.Helper
{
    public class FileHelper
    {
        /// <summary>
        /// Deletes each listed path that exists as a file. Paths that are missing, or that name
        /// directories, are skipped without error. A null list throws at the foreach.
        /// </summary>
        public static void RemoveFiles(List<string> pathList)
        {
            foreach (var path in pathList)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Deletes each existing directory together with everything under it, because the recursive
        /// flag is true. Missing paths are skipped.
        /// </summary>
        public static void RemoveDirectories(List<string> pathList)
        {
            foreach (var path in pathList)
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
        }

        /// <summary>
        /// Stops at the first path that is not an existing file. An empty list yields true.
        /// </summary>
        public static bool IsFiles(List<string> fileList)
        {
            foreach (var path in fileList)
            {
                if (!File.Exists(path))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sorts each path into the found or the missing list, keeping input order, and returns
        /// true only when nothing is missing. Both out lists are new on every call, so an empty
        /// input gives two empty lists and true.
        /// </summary>
        public static bool IsFiles(List<string> fileList, out List<string> isFileList, out List<string> notFileList)
        {
            isFileList = new List<string>();
            notFileList = new List<string>();

            foreach (var path in fileList)
            {
                if (File.Exists(path))
                {
                    isFileList.Add(path);
                }
                else
                {
                    notFileList.Add(path);
                }
            }
            if(notFileList.Count > 0)
            {
                return false;
            }
            return true;
        }

        public static bool IsDirectories(List<string> pathList)
        {
            foreach (var path in pathList)
            {
                if (!Directory.Exists(path))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The StreamWriter path constructor creates the file or replaces any existing contents
        /// rather than appending.
        /// </summary>
        public static void CreateFile(string targetFile, string content)
        {
            using (StreamWriter stream = new StreamWriter(targetFile))
            {
                stream.Write(content);
            }
        }

        /// <summary>
        /// Copies with overwrite enabled. It checks the source first, so a missing source is
        /// reported as such instead of surfacing as a copy error. It then confirms that both paths
        /// exist after the copy.
        /// </summary>
        public static void CopyAndReplaceFile(string sourceFile, string targetFile)
        {
            List<string> fileList;
            List<string> notFileList;
            List<string> toCheckFileList = new List<string> { 
                sourceFile
                , targetFile
            };

            // Only the source is checked here because the target may not exist yet.
            if (!IsFiles(new List<string> { sourceFile }, out fileList, out notFileList))
            {
                throw new Exception(string.Format("Source file [{0}] not found", string.Join(",", notFileList)));
            }

            File.Copy(sourceFile, targetFile, true);

            // The post-copy check throws and names whichever of the two paths is missing.
            if(!IsFiles(toCheckFileList, out fileList, out notFileList))
            {
                throw new Exception(string.Format("Failed to copy file. [{0}] not found", string.Join(",", notFileList)));
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        public static void CreateDirectory(string targetPath)
        {
            if (!IsDirectories(new List<string> { targetPath }))
            {
                Directory.CreateDirectory(targetPath);
            }
        }

        public static string DirectorySeparatorString
        {
            get
            {
                return Path.DirectorySeparatorChar.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reads a resource embedded in the assembly that contains this class, decoding it as
        /// UTF-8. If no resource has that name, GetManifestResourceStream gives null, the using
        /// block accepts it, and an empty string is returned.
        /// </summary>
        public static string ReadResourceFile(string resourceUri)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string swTemplet = String.Empty;
            using (Stream resFilestream = asm.GetManifestResourceStream(resourceUri))
            {
                if (resFilestream != null)
                {
                    using (StreamReader sr = new StreamReader(resFilestream, Encoding.UTF8))
                    {
                        swTemplet = sr.ReadToEnd();
                    }
                }
            }
            return swTemplet;
        }

        /// <summary>
        /// 给指定路径添加写权限
        /// </summary>
        /// <param name="physicalPath"></param>
        public static void SetSecurity(string physicalPath, string account)
        {
            DirectorySecurity dirSecurity = Directory.GetAccessControl(physicalPath);
            // The account string is resolved as an account name. No inheritance flags are given,
            // so the rules apply to this directory itself and not to its children.
            FileSystemAccessRule write = new FileSystemAccessRule(account, FileSystemRights.Write, AccessControlType.Allow);
            FileSystemAccessRule modify = new FileSystemAccessRule(account, FileSystemRights.Modify, AccessControlType.Allow);
            dirSecurity.AddAccessRule(write);
            dirSecurity.AddAccessRule(modify);
            // The rules exist only in the in-memory copy until this call writes them back.
            Directory.SetAccessControl(physicalPath, dirSecurity);
        }

        // Adds an ACL entry on the specified directory for the specified account.
        public static void SetSecurity(string folderpath, WellKnownSidType wellknownsidtype)
        {
            DirectoryInfo dInfo = new DirectoryInfo(folderpath);
            // Passing a null domain SID only works for well-known SID types that do not need a
            // domain.
            SecurityIdentifier sid = new SecurityIdentifier(wellknownsidtype, null);

            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(sid, 
                FileSystemRights.Write,
                AccessControlType.Allow));
            dSecurity.AddAccessRule(new FileSystemAccessRule(sid,
                FileSystemRights.Modify,
                AccessControlType.Allow));
            // The Write and Modify rules take effect only when the changed security object is
            // written back here.
            dInfo.SetAccessControl(dSecurity);
        }
    }
}
