using System;
using System.IO;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Install and home folders, and small file reads.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// The application's base folder, ending in a directory separator.
        /// </summary>
        public static string GetInstallPath()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// TORSATRA_HOME (process, then machine), else the install path.
        /// </summary>
        public static string GetHomePath()
        {
            string home = Environment.GetEnvironmentVariable("TORSATRA_HOME");
            if (string.IsNullOrEmpty(home))
            {
                home = Environment.GetEnvironmentVariable("TORSATRA_HOME", EnvironmentVariableTarget.Machine);
            }
            return string.IsNullOrEmpty(home) ? GetInstallPath() : home;
        }

        /// <summary>
        /// The whole text of a file, or "" when it does not exist.
        /// </summary>
        public static string ReadFileContext(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static bool IsFile(string path)
        {
            return File.Exists(path);
        }
    }
}
