/*
 * Reports memory figures for the machine and for single processes from three sources: WMI queries
 * through System.Management, Windows performance counters, and the GlobalMemoryStatusEx call bound
 * at the top of the class. It also looks up a process's command line and pid through WMI. Every
 * method is static and stands alone, except GetAvailMemorySize, which reads the structure that
 * GetMemoryInfo fills. Most sizes are turned into megabytes, while GetAvailMemorySize returns the
 * structure's value as it stands. Failures are logged to the SETUP logger, and some paths return 0
 * in place of a value.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;

namespace torsatra.Common.Util
{
    public class MemoryUtil
    {
        /// <summary>
        /// The managed name is GlobalMemoryStatus, but the bound entry point is
        /// GlobalMemoryStatusEx, so the structure passed in must carry its own size in dwLength.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GlobalMemoryStatusEx", CharSet = CharSet.Auto)]
        public static extern void GlobalMemoryStatus(ref MEMORY_INFO meminfo);

        /// <summary>
        /// 获取系统可用的内存 MB
        /// </summary>
        /// <returns>可用的内存（单位：MB）</returns>
        public static double GetAvailMemory()
        {
            //剩余可用内存，M
            double availKM = 0;
            try
            {
                ManagementClass mos = new ManagementClass("Win32_PerfFormattedData_PerfOS_Memory");

                ManagementObjectCollection moc = mos.GetInstances();

                // Sums AvailableMBytes over every instance returned. The value is already in
                // megabytes, so no conversion follows. A value that long.Parse can't read throws
                // into the catch below.
                foreach (ManagementObject mo in moc)
                {
                    if (mo.Properties["AvailableMBytes"].Value != null)
                    {
                        availKM += long.Parse(mo.Properties["AvailableMBytes"].Value.ToString());  //计算可用总内存
                    }
                }

                moc.Dispose();
                mos.Dispose();

                return availKM;
            }
            catch (Exception ex)
            {
                SOLDERALog.SOLDERALogger.SETUP.Debug("Win32_PerfFormattedData_PerfOS_Memory", ex);

                SOLDERALog.SOLDERALogger.SETUP.Debug("Run lodctr /r command.");

                // After the WMI read fails, lodctr /s first saves the current performance counter
                // settings to a file named lodctr_bak under the install path. Then lodctr /r
                // rebuilds the settings before the counter is read directly. The save has to come
                // before the rebuild so the earlier settings are kept.
                CommandUtil.ExecuteCmdCommand(string.Format("lodctr /s:\"{0}\"", FileUtil.GetInstallPath() + "lodctr_bak"));

                CommandUtil.ExecuteCmdCommand("lodctr /r");

                try
                {

                    PerformanceCounter performanceCounter1 = new PerformanceCounter("Memory", "Available MBytes", true);

                    // The counter is opened read-only, and Available MBytes is already in MB. If
                    // this read also fails, availKM keeps whatever the WMI loop summed before the
                    // exception, which is 0 if the failure came before the first add.
                    availKM = performanceCounter1.NextValue();

                }
                catch (Exception e)
                {
                    SOLDERALog.SOLDERALogger.SETUP.Debug("1", e);
                }


                return availKM;
            }

        }

        /// <summary>
        /// 获取物理内存，MB
        /// </summary>
        /// <returns>物理内存</returns>
        public static int GetPhisicalMemory()
        {

            //运行RAM总量，M            
            long totalKM = 0;

            ManagementObjectSearcher searcher = new ManagementObjectSearcher();
            searcher.Query = new SelectQuery("Win32_ComputerSystem ", "", new string[] { "TotalPhysicalMemory" });

            ManagementObjectCollection collection = searcher.Get();

            ManagementObjectCollection.ManagementObjectEnumerator em = collection.GetEnumerator();

            // Sums TotalPhysicalMemory, which is in bytes, over every instance. A single value
            // that can't be parsed logs the error and returns 0 for the whole call.
            while (em.MoveNext())
            {
                ManagementBaseObject baseObj = em.Current;
                if (baseObj.Properties["TotalPhysicalMemory"].Value != null)
                {
                    try
                    {
                        totalKM += long.Parse(baseObj.Properties["TotalPhysicalMemory"].Value.ToString());  //计算总内存
                    }
                    catch (Exception ex)
                    {
                        SOLDERALog.SOLDERALogger.SETUP.Debug("GetPhisicalMemory", ex);
                        return 0;
                    }
                }
            }

            // Two divisions by 1024 turn bytes into MB and drop any remainder, so 17179869184
            // bytes gives 16384.
            return (int)(totalKM / 1024 / 1024);

        }

        /// <summary>
        /// 获取进程内存使用 MB
        /// </summary>
        /// <param name="ProcessName">进程名</param>
        /// <returns>进程内存使用（单位：MB）</returns>
        public static int GetProcessMemory(string ProcessName)
        {
            Process[] processes = Process.GetProcessesByName(ProcessName);
            if (processes == null || processes.Length == 0)
            {
                SOLDERALog.SOLDERALogger.SETUP.Info(string.Format("The process {0} is not running!", ProcessName));
                return 0;
            }

            using (processes[0])
            {
                // The counter instance is chosen by the name passed in, not by the Process object
                // found above. That lookup only checks that some process of this name is running.
                using (PerformanceCounter ramCounter = new PerformanceCounter("Process", "Working Set - Private", ProcessName))
                {
                    // Working Set - Private is counted in bytes. Dividing by 1048576 and rounding
                    // with Convert.ToInt32 gives MB, so 157286400 bytes gives 150.
                    return Convert.ToInt32(ramCounter.NextValue() / (1024 * 1024f));
                }
            }
        }

        /// <summary>
        /// 获取进程内存使用 MB
        /// </summary>
        /// <param name="Pid">进程id</param>
        /// <returns>进程内存使用（单位：MB）</returns>
        public static int GetProcessMemory(int Pid)
        {
            Process process = null;
            PerformanceCounter performanceCounter = null;
            try
            {
                // GetProcessById throws when no process has this id, so that case leaves the
                // method as an exception. The finally block still disposes whatever was created
                // before the throw.
                process = Process.GetProcessById(Pid);
                if (process == null)
                {
                    SOLDERALog.SOLDERALogger.SETUP.Info(string.Format("The process {0} is not running!", Pid));
                    return 0;
                }

                // The counter is looked up by the process name resolved from the pid, not by the
                // pid itself.
                performanceCounter = new PerformanceCounter("Process", "Working Set - Private", process.ProcessName);

                return Convert.ToInt32(performanceCounter.NextValue() / (1024 * 1024f));
            }
            finally
            {
                if (process != null)
                {
                    process.Dispose();
                }

                if (performanceCounter != null)
                {
                    performanceCounter.Dispose();
                }
            }
        }

        /// <summary>
        /// 通过进程名获取进程命令行
        /// </summary>
        public static string GetCommandLineOfProcess(string ProcessName, out int pid)
        {
            string CommandLine = "";
            pid = 0;
            // Backslashes are doubled and single quotes escaped so the name fits inside the quoted
            // WQL string literal, and a null name becomes an empty string. For example, a'b.exe
            // becomes a\'b.exe in the query.
            string safeName = (ProcessName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            string FileName = string.Format("select CommandLine,ProcessId from Win32_Process where Name='{0}'", safeName);
            ManagementObjectSearcher ind = new ManagementObjectSearcher(FileName);
            ManagementObjectCollection indc = ind.Get();
            // When no process matches, the method returns an empty string and pid stays 0.
            if (indc != null && indc.Count > 0)
            {
                foreach (ManagementObject tnp in indc)
                {
                    // With several matches, the last process enumerated wins for both the command
                    // line and the pid. A null CommandLine, seen for processes whose command line
                    // cannot be read, becomes an empty string.
                    CommandLine = Convert.ToString(tnp["CommandLine"]);
                    pid = int.Parse(tnp["ProcessId"].ToString());
                }
            }
            return CommandLine;
        }

        public static MEMORY_INFO GetMemoryInfo()
        {
            MEMORY_INFO myMem;

            myMem = new MEMORY_INFO();
            // GlobalMemoryStatusEx reads dwLength as the size of the structure it fills.
            myMem.dwLength = (UInt32)Marshal.SizeOf(typeof(MEMORY_INFO));
            GlobalMemoryStatus(ref myMem);

            return myMem;
        }

        public static ulong GetAvailMemorySize()
        {
            MEMORY_INFO myMemInfo = MemoryUtil.GetMemoryInfo();
            // Each field of the structure is logged in turn at debug level, with memSize reused as
            // the text for each one.
            String memSize = myMemInfo.dwAvailPageFile.ToString();
            SOLDERALog.SOLDERALogger.SETUP.Debug("dwAvailPageFile Size:" + memSize);

            memSize = myMemInfo.dwAvailPhys.ToString();
            SOLDERALog.SOLDERALogger.SETUP.Debug("dwAvailPhys Size:" + memSize);

            memSize = myMemInfo.dwAvailVirtual.ToString();
            SOLDERALog.SOLDERALogger.SETUP.Debug("dwAvailVirtual Size:" + memSize);

            memSize = myMemInfo.dwLength.ToString();
            SOLDERALog.SOLDERALogger.SETUP.Debug("dwLength Size:" + memSize);

            memSize = myMemInfo.dwMemoryLoad.ToString();
            SOLDERALog.SOLDERALogger.SETUP.Debug("dwMemoryLoad Size:" + memSize);

            memSize = myMemInfo.dwTotalPageFile.ToString();
            SOLDERALog.SOLDERALogger.SETUP.Debug("dwTotalPageFile Size:" + memSize);

            memSize = myMemInfo.dwTotalPhys.ToString();
            SOLDERALog.SOLDERALogger.SETUP.Debug("dwTotalPhys Size:" + memSize);

            memSize = myMemInfo.dwTotalVirtual.ToString();
            SOLDERALog.SOLDERALogger.SETUP.Debug("dwTotalVirtual Size:" + memSize);

            // Returns dwAvailPhys, the available physical memory; the other fields are only logged.
            return myMemInfo.dwAvailPhys;
        }
    }
}
