/*
 * Builds WMI paths, scopes, objects, classes and query results for one SCCMServer, whose address
 * must be set when the instance is created. The path and scope methods come first: WMIObject,
 * WMIClass, WMISearcher and WMIExist each call WMIScope, which connects a new scope with
 * packet-level authentication, impersonation and a fifteen-minute timeout. Credentials come from
 * the server only when its user name is not empty. Each method that fails logs the error and
 * rethrows it.
 */
using SOLDERALog;
using System;
using System.Management;
using torsatra.Common.Model;

namespace torsatra.Common.Helper
{
    public class WMIManagerment
    {
        private SCCMServer pServer;

        public torsatra.Common.Model.SCCMServer Server
        {
            get { return pServer; }
            set { pServer = value; }
        }

        /// <summary>
        /// Rejects a server whose IPAddress is null or empty, so every later path can name a host.
        /// </summary>
        public WMIManagerment(SCCMServer wmiServer)
        {
            pServer = wmiServer;
            if (String.IsNullOrEmpty(pServer.IPAddress))
            {
                throw new ArgumentException("Server hostname or IP is empty");
            }
        }

        public ConnectionOptions WMIConnectionOption()
        {
            ConnectionOptions connectionOptions = new ConnectionOptions();
            connectionOptions.Impersonation = ImpersonationLevel.Impersonate;
            connectionOptions.Authentication = AuthenticationLevel.Packet;
            connectionOptions.Timeout = new TimeSpan(00, 15, 00);
            connectionOptions.EnablePrivileges = true;
            // With an empty user name no credentials are set, so the connection runs as the
            // current user.
            if (pServer.UserName != "")
            {
                connectionOptions.Username = pServer.UserName;
                connectionOptions.Password = pServer.UserPassword;
            }
            return connectionOptions;
        }

        /// <summary>
        /// Builds a path to a class and, when wmiCondition is not empty, to one instance of it:
        /// class "Win32_Share" and condition "Name='pkg'" give the relative path
        /// Win32_Share.Name='pkg'.
        /// </summary>
        public ManagementPath WMIPath(string hostname, string wmiNamesapce, string wmiClassname, string wmiCondition)
        {
            try
            {
                ManagementPath mp = new ManagementPath();
                mp.Server = hostname;
                mp.NamespacePath = wmiNamesapce;
                mp.ClassName = wmiClassname;

                if (wmiCondition != "")
                {
                    mp.RelativePath = wmiClassname + "." + wmiCondition;
                }
                return mp;
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.Error("Init WMI management path failed", e);
                throw;
            }
        }

        /// <summary>
        /// Connect is called here, so an unreachable host or a bad login fails in this method and
        /// not in later calls.
        /// </summary>
        public ManagementScope WMIScope(ManagementPath mp)
        {
            try
            {
                ManagementScope ms = null;
                ConnectionOptions connection = WMIConnectionOption();
                ms = new ManagementScope(mp, connection);
                ms.Connect();
                return ms;
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.Error("Init WMI management scope failed", e);
                throw;
            }
        }

        /// <summary>
        /// Get fetches the object at once, so a path with no matching instance throws here. The
        /// options ask for amended qualifiers with no time limit.
        /// </summary>
        public ManagementObject WMIObject(ManagementPath mp)
        {
            try
            {
                ManagementScope ms = WMIScope(mp);
                ObjectGetOptions moc = new ObjectGetOptions(null, TimeSpan.MaxValue, true);
                ManagementObject mob = new ManagementObject(ms, mp, moc);
                mob.Get();
                return mob;
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.Error("Init WMI management object failed", e);
                throw;
            }
        }

        /// <summary>
        /// Sets the class name on the caller's path object itself, so the caller sees that change
        /// after the call returns.
        /// </summary>
        public ManagementClass WMIClass(ManagementPath mp, String wmiClassname)
        {
            try
            {
                mp.ClassName = wmiClassname;
                ManagementScope ms = WMIScope(mp);
                ObjectGetOptions moc = new ObjectGetOptions(null, TimeSpan.MaxValue, true);
                ManagementClass mob = new ManagementClass(ms, mp, moc);
                return mob;
            }
            catch (Exception e)
            {

                SOLDERALogger.DEFAULT.Error("Init WMI management class failed", e);
                throw;
            }
        }

        public ManagementObjectCollection WMISearcher(ManagementPath mp, ObjectQuery oq)
        {
            try
            {
                ManagementScope ms = WMIScope(mp);
                ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, oq);
                return mos.Get();
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.Error("Init WMI management object collection failed", e);
                throw;
            }
        }

        /// <summary>
        /// Lists the subclasses of the class at mp and returns true when any one's __Class equals
        /// wmiClassname, ignoring case; no match gives false.
        /// </summary>
        public bool WMIExist(ManagementPath mp, string wmiClassname)
        {
            ManagementScope ms = WMIScope(mp);
            ObjectGetOptions moc = new ObjectGetOptions(null, TimeSpan.MaxValue, true);
            ManagementClass mob = new ManagementClass(ms, mp, moc);
            foreach (ManagementObject mo in mob.GetSubclasses())
            {
                String name = Convert.ToString(mo["__Class"]);
                if (name.Equals(wmiClassname, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
