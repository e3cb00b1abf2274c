/*
 * Controls Windows services on a local or remote machine through the WMI class Win32_Service in
 * the root\cimv2 namespace. Each operation has an overload taking an SCCMServer, which passes its
 * address, credentials and authentication flag to the string-based overload. Start and stop invoke
 * the WMI method and then poll IsServiceRunning or IsServiceStopped every ten seconds until the
 * state matches or the timeout in milliseconds runs out; they throw if it never matches. Pause and
 * resume only invoke the method and log. Each call opens and disposes its own WMIConnector, so no
 * connection is shared, and restart is a stop followed by a start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using torsatra.Common.I18N;
using torsatra.Common.Model;
using torsatra.Common.WMI;
using SOLDERALog;

namespace torsatra.Common.Helper
{
    /// <summary>
    /// This class provides helping methods for Microsoft Service.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Forwards the server's fields to the string-based overload.
        /// </summary>
        public static bool HasService(SCCMServer server, string serviceName)
        {
            return HasService(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, serviceName);
        }

        /// <summary>
        /// Fetches the Name of every Win32_Service instance and tests membership. For string values
        /// the match is exact and case-sensitive.
        /// </summary>
        public static bool HasService(string server, string username, string password, bool isWindowsAuth, string serviceName)
        {
            using (WMIConnector connector = new WMIConnector(server, username, password, isWindowsAuth, "\\root\\cimv2"))
            {
                List<object> result = connector.GetWMIInstanceList("Win32_Service", "Name");
                return result.Contains(serviceName);
            }
        }

        public static void StartService(SCCMServer server, string serviceName, int timeout)
        {
            StartService(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, serviceName, timeout);
        }

        /// <summary>
        /// The timeout is in milliseconds and governs only the polling, not the WMI call itself.
        /// </summary>
        public static void StartService(string server, string username, string password, bool isWindowsAuth, string serviceName, int timeout)
        {
            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperStartServiceInfo, serviceName, server));

            using (WMIConnector connector = new WMIConnector(server, username, password, isWindowsAuth, "\\root\\cimv2"))
            {
                // The WMI method's return value is not examined. Success is judged only by the
                // polled state below.
                connector.InvokeMethod("Win32_Service", "StartService", "name", serviceName, null);
            }
            bool isSuccess = false;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            do
            {
                if (IsServiceRunning(server, username, password, isWindowsAuth, serviceName, timeout))
                {
                    isSuccess = true;
                    break;
                }
                Thread.Sleep(10 * 1000);
            } while (sw.Elapsed.Duration().TotalMilliseconds < timeout);
            sw.Stop();

            // This final check catches a service that reached Running during the last sleep, so it
            // is not reported as a timeout.
            if (!isSuccess && !IsServiceRunning(server, username, password, isWindowsAuth, serviceName, timeout))
            {
                throw new Exception(String.Format(Resource.StartServiceTimeout, server, serviceName));
            }
            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperStartServiceStarted, serviceName, server));
        }

        public static void StopService(SCCMServer server, string serviceName, int timeout)
        {
            StopService(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, serviceName, timeout);
        }

        public static void StopService(string server, string username, string password, bool isWindowsAuth, string serviceName, int timeout)
        {
            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperStopService, serviceName, server));

            using (WMIConnector connector = new WMIConnector(server, username, password, isWindowsAuth, "\\root\\cimv2"))
            {
                // As with start, success is decided by polling the state, not by the result of
                // this call.
                connector.InvokeMethod("Win32_Service", "StopService", "name", serviceName, null);
            }

            bool isSuccess = false;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            do
            {
                // States such as Stop Pending are not counted as stopped, so polling continues
                // through them.
                if (IsServiceStopped(server, username, password, isWindowsAuth, serviceName, timeout))
                {
                    isSuccess = true;
                    break;
                }
                Thread.Sleep(10 * 1000);
            } while (sw.Elapsed.Duration().TotalMilliseconds < timeout);
            sw.Stop();

            // Throws only when the loop gave up and a last check still does not see Stopped.
            if (!isSuccess && !IsServiceStopped(server, username, password, isWindowsAuth, serviceName, timeout))
            {
                throw new Exception(String.Format(Resource.ServiceHelperRestartServiceTimeout, server, serviceName));
            }
            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperStopServiceStopped, serviceName, server));
        }

        public static void PauseService(SCCMServer server, string serviceName, int timeout)
        {
            PauseService(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, serviceName, timeout);
        }

        /// <summary>
        /// Returns right after the WMI call without checking the service state, so the paused log
        /// line only means the request was sent.
        /// </summary>
        public static void PauseService(string server, string username, string password, bool isWindowsAuth, string serviceName, int timeout)
        {
            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperPauseServiceInfo, serviceName, server));

            using (WMIConnector connector = new WMIConnector(server, username, password, isWindowsAuth, "\\root\\cimv2"))
            {
                connector.InvokeMethod("Win32_Service", "PauseService", "name", serviceName, null);
            }
            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelpeServicPaused, serviceName, server));
        }

        public static void ResumeService(SCCMServer server, string serviceName, int timeout)
        {
            ResumeService(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, serviceName, timeout);
        }

        /// <summary>
        /// Like pause, this sends the request and logs without waiting to confirm the Running
        /// state.
        /// </summary>
        public static void ResumeService(string server, string username, string password, bool isWindowsAuth, string serviceName, int timeout)
        {
            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperResumeService, serviceName, server));
            using (WMIConnector connector = new WMIConnector(server, username, password, isWindowsAuth, "\\root\\cimv2"))
            {
                connector.InvokeMethod("Win32_Service", "ResumeService", "name", serviceName, null);
            }
            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperServiceResumed, serviceName, server));
        }

        public static void RestartService(SCCMServer server, string serviceName, int timeout)
        {
            RestartService(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, serviceName, timeout);
        }

        /// <summary>
        /// Stop runs first. If it times out, its exception propagates and start is never tried. The
        /// worst-case wait is about two timeouts plus the final sleeps.
        /// </summary>
        public static void RestartService(string server, string username, string password, bool isWindowsAuth, string serviceName, int timeout)
        {
            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperRestartService, serviceName, server));

            StopService(server, username, password, isWindowsAuth, serviceName, timeout);
            StartService(server, username, password, isWindowsAuth, serviceName, timeout);

            SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperRestartServiceRestarted, serviceName, server));
        }

        public static bool IsServiceRunning(SCCMServer server, string serviceName, int timeout)
        {
            return IsServiceRunning(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, serviceName, timeout);
        }

        /// <summary>
        /// Selects the State attribute of instances whose Name equals serviceName. Only exactly one
        /// match can count. Zero matches (an unknown service) or several matches fall through to
        /// false, as does a state that is not a string, because the cast then yields null.
        /// </summary>
        public static bool IsServiceRunning(string server, string username, string password, bool isWindowsAuth, string serviceName, int timeout)
        {
            using (WMIConnector connector = new WMIConnector(server, username, password, isWindowsAuth, "\\root\\cimv2"))
            {
                Dictionary<string, string> keyValueMap = new Dictionary<string, string>();
                keyValueMap["Name"] = serviceName;

                List<object> serviceState = connector.GetWMIInstanceAttributeList("Win32_Service", "State", keyValueMap);

                if (serviceState.Count == 1)
                {
                    String state = serviceState[0] as String;
                    SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperServiceState, serviceName, state, server));

                    // The comparison ignores case, so a value of "running" also counts.
                    if ("Running".Equals(state, StringComparison.CurrentCultureIgnoreCase))
                    {
                        SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperIsServiceRunningRunning, serviceName, server));
                        return true;
                    }
                }
                SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperIsServiceRunningNotRunning, serviceName, server));
                return false;
            }
        }

        public static bool IsServiceStopped(SCCMServer server, string serviceName, int timeout)
        {
            return IsServiceStopped(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, serviceName, timeout);
        }

        /// <summary>
        /// Mirrors IsServiceRunning, but compares against Stopped. Transitional states return
        /// false.
        /// </summary>
        public static bool IsServiceStopped(string server, string username, string password, bool isWindowsAuth, string serviceName, int timeout)
        {
            using (WMIConnector connector = new WMIConnector(server, username, password, isWindowsAuth, "\\root\\cimv2"))
            {
                Dictionary<string, string> keyValueMap = new Dictionary<string, string>();
                keyValueMap["Name"] = serviceName;

                List<object> serviceState = connector.GetWMIInstanceAttributeList("Win32_Service", "State", keyValueMap);

                if (serviceState.Count == 1)
                {
                    String state = serviceState[0] as String;
                    SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperServiceState, serviceName, state, server));

                    if ("Stopped".Equals(state, StringComparison.CurrentCultureIgnoreCase))
                    {
                        SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperServiceIsStopped, serviceName, server));
                        return true;
                    }
                }
                SOLDERALogger.DEFAULT.Info(String.Format(Resource.ServiceHelperServiceNotStopped, serviceName, server));
                return false;
            }
        }
    }
}
