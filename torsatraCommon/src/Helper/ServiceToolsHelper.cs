/*
 * Records an exception in a per-token error log under a services-data folder, then runs an
 * external ServiceTools.exe against that log and reports success by its exit code. A token
 * combines a four-character random part with a timestamp. All path helpers derive from
 * GetRootFolder, which resolves a base directory from machine environment variables or the
 * application base, appends NormalizeConsole/ServicesData and creates it when missing.
 * HandlerException calls the pieces in order: make a new token, create its folder, append to its
 * Err.log, then run the tool through cmd.exe. The token checks test only whether the folder or the
 * Err.log exists.
 */
using System;
using SOLDERALog;

namespace torsatra.Common.Helper
{
    public class ServiceToolsHelper
    {
        #region 处理异常
        /// <param name="se">异常</param> 
        public static bool HandlerException(Exception se)
        {
            // The folder must be created first because File.AppendText does not create missing
            // directories.
            string token = GetNewToken();
            GetOrCreateTokenFolder(token);
            string errFilePath= GetErrFileByToken(token);

            using (System.IO.StreamWriter file = System.IO.File.AppendText(errFilePath))
            {
                // Text is appended, so a reused token gathers several entries. Write(se) prints
                // the exception's ToString, which includes its message and stack trace.
                file.WriteLine(string.Format("Call by ServiceToolsHelper. token={0}",token)); 
                file.Write(se);            
                file.WriteLine(string.Format("-------------------"));
            }
            // The tool path is built from GetBinFolder plus Bin, not from the ServicesData root
            // where the log is kept.
            string appPath = System.IO.Path.Combine(GetBinFolder(),"Bin", "ServiceTools.exe");
            string argString = string.Format("\"{0}\" -T=MATCH_ERR_FILE -PATH=\"{1}\" -PRINT_ONLY=1", appPath, errFilePath);
            string errMsg = ""; string outMsg = "";
            SOLDERALog.SOLDERALogger.DEFAULT.Debug(argString);
            // ExecuteCommandWithExitCode also returns -1 when starting or reading the process
            // throws, so that case gives false as well.
            int exitCode = ExecuteCommandWithExitCode(argString, ref errMsg, ref outMsg);

            //exit code !=0 
            if (exitCode != 0) 
            {
                return false; 
            }
            return true;
        }
        /// <summary>
        /// Runs one line in cmd.exe by writing it to standard input and then sending exit. It
        /// returns cmd.exe's exit code, or -1 if anything throws before that code is read. Output
        /// and error text come back through the ref parameters and are logged at Info level.
        /// </summary>
        private static  int ExecuteCommandWithExitCode(string commandLine, ref string errorMsg, ref string outputMsg)
        {
            int exitCode = -1;
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            String cmd = "";
            try
            {
                process.StartInfo.FileName = "cmd.exe";

                // Redirecting the standard streams requires UseShellExecute to be false.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;

                process.Start();
                cmd = commandLine;
                process.StandardInput.WriteLine(cmd);
                // Sending exit makes cmd terminate after the command, which lets the reads to end
                // of stream on its pipes finish.
                process.StandardInput.WriteLine("exit");
                // Standard output is read in the background while standard error is read to the end,
                // so neither pipe can fill up and block the child.
                System.Threading.Tasks.Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
                errorMsg = process.StandardError.ReadToEnd();
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    SOLDERALogger.DEFAULT.Info(errorMsg);
                }
                // Result blocks until standard output closes, which happens when cmd exits.
                outputMsg = outputTask.Result;
                if (!string.IsNullOrEmpty(outputMsg))
                {
                    SOLDERALogger.DEFAULT.Info(outputMsg);
                }
                // Waiting for exit only after both pipes are drained keeps the child from stalling
                // on a full buffer.
                process.WaitForExit();

                exitCode = process.ExitCode;
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(ex);
            }
            finally
            {
                // Any exception from Close or Dispose is swallowed, so cleanup cannot replace the
                // return value.
                try
                {
                    process.Close();
                    process.Dispose();
                }
                catch (Exception)
                {
                }
            }
            return exitCode;
        }

        /// <summary>
        /// _randomLock guards the increment of _randomSeed, a counter that cycles through 0 to 9.
        /// </summary>
        private static object _randomLock = new object();
        private static int _randomSeed = 0;

        /// <summary>
        /// 四位数的短token
        /// </summary>
        /// <returns></returns>
        public static string GetTreeNumRandom()
        {
            // Returns a three-digit number from 100 to 998, since the upper bound of Next is
            // exclusive, followed by one counter digit. The counter starts at 0 and is incremented
            // before use, so calls produce digits 1 through 9 and then 0. For example, 537 with
            // counter 4 gives "5374". A new Random is created on every call.
            Random rd = new Random();
            int rdresult;
            int maxValue = 999;//如需要其他范围，相应设置即可   
            int minValue = 100;//如需要其他范围，相应设置即可 
            rdresult = rd.Next(minValue, maxValue);

            lock (_randomLock)
            {
                // increase seed 
                if (_randomSeed >= 9) _randomSeed = 0;
                else _randomSeed++;
            }
            return rdresult.ToString().Trim() + _randomSeed;
        }
        /// <summary>
        /// 如："5464_201604051023"
        /// </summary>
        /// <returns>5464_201604051023</returns>
        public static string GetNewToken()
        {
            // The timestamp goes only to the minute, so tokens made within the same minute are
            // told apart only by the random part.
            string time = DateTime.Now.ToString("yyyyMMddhhmm");
            return GetTreeNumRandom() + "_" + time;
        }
        /// <summary>
        /// Uses the machine-level TORSATRA_HOME first, then NORMALIZE_BI_HOME, then the application
        /// base.
        /// </summary>
        public static string GetBinFolder()
        {
            // The result is the parent of the Bin folder that holds ServiceTools.exe. A warning is
            // logged only when falling back to the application base.
            string etl_root = "";
            etl_root = Environment.GetEnvironmentVariable("TORSATRA_HOME", EnvironmentVariableTarget.Machine);
            if (string.IsNullOrEmpty(etl_root))
            {
                etl_root = Environment.GetEnvironmentVariable("NORMALIZE_BI_HOME", EnvironmentVariableTarget.Machine);
            }
            if (string.IsNullOrEmpty(etl_root))
            {
                //当前程序的Bin目录，最长被调用的目录在Console/bin，确保Console/bin/ServiceTools存在
                etl_root = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                SOLDERALog.SOLDERALogger.DEFAULT.WarnFormat("Can't find Environment in context, using current application path={0}", etl_root);
            }
            return etl_root;
        }
        /// <summary>
        /// Resolves the base folder the same way as GetBinFolder, then appends
        /// NormalizeConsole/ServicesData. The environment is read again and the folder created if
        /// needed on every call, so every token path helper may create this folder as a side
        /// effect.
        /// </summary>
        public static string GetRootFolder()
        {
            string etl_root = "";
            etl_root = Environment.GetEnvironmentVariable("TORSATRA_HOME", EnvironmentVariableTarget.Machine);
            if (string.IsNullOrEmpty(etl_root))
            {
                etl_root = Environment.GetEnvironmentVariable("NORMALIZE_BI_HOME", EnvironmentVariableTarget.Machine);
            }
            if (string.IsNullOrEmpty(etl_root))
            {
                //当前程序的Bin目录，最长被调用的目录在Console/bin，确保Console/bin/ServiceTools存在
                etl_root = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                SOLDERALog.SOLDERALogger.DEFAULT.WarnFormat("Can't find Environment in context, using current application path={0}", etl_root);
            }
            string path = System.IO.Path.Combine(etl_root, "NormalizeConsole/ServicesData");
            if (!System.IO.Directory.Exists(path))
            {
                SOLDERALog.SOLDERALogger.DEFAULT.WarnFormat("Can't find ServicesData folder in context, create it. Path={0}", path);
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }
        /// <summary>
        /// Path.Combine returns fileOrPath unchanged when it is a rooted path, so an absolute
        /// argument bypasses the root folder.
        /// </summary>
        public static string GetContextPath(string fileOrPath)
        {
            //子目录可以用反斜杠或者正向斜杠
            string tokenFolder = System.IO.Path.Combine(GetRootFolder(), fileOrPath);
            return tokenFolder;
        }

        /// <summary>
        /// 获取基于token临时目录，目录保存在 %TORSATRA_HOME%/NormalizeConsole/ServicesData/{token}
        /// </summary>
        /// <param name="token">token</param>
        /// <returns></returns>
        public static string GetFolderByToken(string token)
        {
            string tokenFolder = GetContextPath(token);
            return tokenFolder;
        }
        /// <summary>
        /// 判断Token是否有效
        /// </summary>
        /// <param name="token">token</param>
        /// <returns></returns>
        public static bool ExistToken(string token)
        {
            return ExistToken(token, false);
        }
        /// <summary>
        /// 判断Token是否有效
        /// </summary>
        /// <param name="token">token</param>
        /// <param name="isWarning">Token是否有效时候不存在输出警告，如果无效输出警告</param>
        /// <returns></returns>
        public static bool ExistToken(string token, bool isWarning)
        {
            // A token counts as existing exactly when its folder exists. Its contents are not
            // examined.
            string tokenFolder = GetFolderByToken(token);
            if (!System.IO.Directory.Exists(tokenFolder))
            {
                if (isWarning)
                {
                    Console.WriteLine(string.Format("The token doesn't exist. Path=[{0}]", tokenFolder));
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// token存在但是没有错误文件
        /// </summary>
        /// <param name="token">token</param>
        /// <returns></returns>
        public static bool ExistTokenFile(string token)
        {
            return ExistTokenFile(token, false);
        }
        /// <summary>
        /// 判断Token是否有错误文件，仅代表Token所代表对应的流程进展将会出现异常。
        /// </summary>
        /// <param name="token">token</param>
        /// <param name="isWarning">错误文件不存在时是否输出警告</param>
        /// <returns></returns>
        public static bool ExistTokenFile(string token, bool isWarning)
        {
            // Only the presence of Err.log in the token folder is checked, not its contents.
            string errFilePath = GetErrFileByToken(token);
            if (!System.IO.File.Exists(errFilePath))
            {
                if (isWarning)
                {
                    Console.WriteLine(string.Format("The token file doesn't exist. Path=[{0}]", errFilePath));
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Token的错误文件 %TORSATRA_HOME%/NormalizeConsole/ServicesData/{token}/Err.log
        /// </summary>
        /// <param name="token">token</param>
        /// <returns></returns>
        public static string GetErrFileByToken(string token)
        {
            // Each token has at most one Err.log, and HandlerException appends to it.
            string tokenFolder = GetContextPath(token);
            string path = System.IO.Path.Combine(tokenFolder, "Err.log");
            return path;
        }
        /// <summary>
        /// Token的临时目录 %TORSATRA_HOME%/NormalizeConsole/ServicesData/{token}
        /// </summary>
        /// <param name="token">token</param>
        /// <returns></returns>
        public static string GetOrCreateTokenFolder(string token)
        {
            // Directory.CreateDirectory also creates the ServicesData parents if they are missing,
            // although GetRootFolder has already ensured they exist.
            string tokenFolder = GetFolderByToken(token);
            if (!System.IO.Directory.Exists(tokenFolder))
            {
                SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("Create token folder. Path={0}", tokenFolder);
                System.IO.Directory.CreateDirectory(tokenFolder);
            }
            return tokenFolder;
        }


        #endregion
    }
}
