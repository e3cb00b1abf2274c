using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using SOLDERALog;
using torsatra.Common.Const;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.Helper;
using torsatra.Common.Model;
using torsatra.Common.Util;
using torsatra.Common.WMI;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// The fingerprint jobs on the Configuration Manager (SCCM) site server of a fingerprint
    /// process (its JSON is every argument): they go through WMI (WMIHelper, WMIConnector) with
    /// the server and account of the process's FINGERPRINT_CONFIG. WMI needs a Windows host: on
    /// others the jobs answer with the error the WMI classes raise.
    /// </summary>
    public static class FingerPrintBLL
    {
        /// <summary>The SMS provider's namespace, and the site namespace under it.</summary>
        private const string SmsPath = @"\root\sms";
        /// <summary>Where inventory classes are reported from (the MOF's classes).</summary>
        private const string InventoryPath = @"\root\cimv2\sms";
        private const string MofClass = "SOLDERA_Fingerprints";
        private const string ShareName = "SOLDERAFingerprints$";
        private const string ProgramName = "Fingerprints";

        #region Jobs

        /// <summary>
        /// Connects to the server and reads its site code and name into the process; the process
        /// comes back as JSON, with HAS_ERROR and ERROR_MESSAGE set when the server can't be read.
        /// </summary>
        public static string ConnectConfigMgrServer(string jsonString)
        {
            FingerPrintProcess process = Read(jsonString);
            try
            {
                SCCMServer server = GetServer(process);
                IList<object> siteCodes = WMIHelper.GetWMIInstanceList(server, SmsPath, "SMS_ProviderLocation", "SiteCode",
                    new Dictionary<string, string> { { "Machine", process.FingerprintConfig.ServerName } });
                if (siteCodes.Count == 0)
                {
                    throw new Exception(string.Format("[{0}] is not a Configuration Manager site server.", process.FingerprintConfig.ServerName));
                }
                process.FingerprintConfig.SiteCode = Convert.ToString(siteCodes[0]);
                IList<object> siteNames = WMIHelper.GetWMIInstanceList(server, SitePath(process), "SMS_Site", "SiteName",
                    new Dictionary<string, string> { { "SiteCode", process.FingerprintConfig.SiteCode } });
                process.FingerprintConfig.SiteName = siteNames.Count == 0 ? "" : Convert.ToString(siteNames[0]);
                SetError(process, null);
            }
            catch (Exception ex)
            {
                SetError(process, ex);
            }
            return CommonUtil.JsonSerializer(process);
        }

        /// <summary>
        /// Defines the fingerprint inventory class (the MOF) on the site server when it is not
        /// there; true when it is there.
        /// </summary>
        public static bool UpdateMOF(string jsonString)
        {
            FingerPrintProcess process = Read(jsonString);
            SCCMServer server = GetServer(process);
            if (WMIHelper.ObjectExists(server, InventoryPath, MofClass))
            {
                return true;
            }
            using (WMIConnector connector = new WMIConnector(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, InventoryPath))
            {
                ManagementClass mof = connector.GetClass("");
                mof["__CLASS"] = MofClass;
                mof.Qualifiers.Add("SMS_Report", true);
                mof.Qualifiers.Add("SMS_Group_Name", "SOLDERA Fingerprints");
                mof.Qualifiers.Add("SMS_Class_ID", "SOLDERA|FINGERPRINTS|1.0");
                foreach (string name in new[] { "FileName", "FilePath", "Fingerprint", "Version" })
                {
                    mof.Properties.Add(name, CimType.String, false);
                    mof.Properties[name].Qualifiers.Add("SMS_Report", true);
                }
                mof.Properties["FilePath"].Qualifiers.Add("key", true);
                mof.Put();
            }
            return true;
        }

        /// <summary>
        /// Removes the fingerprint inventory class from the site server; true when it is gone.
        /// </summary>
        public static bool DeleteMOF(string jsonString)
        {
            FingerPrintProcess process = Read(jsonString);
            SCCMServer server = GetServer(process);
            if (WMIHelper.ObjectExists(server, InventoryPath, MofClass))
            {
                WMIHelper.RemoveWMIClass(server, InventoryPath, MofClass);
            }
            return true;
        }

        /// <summary>
        /// Removes what a deployed process put on the site server (its advertisement, package and
        /// package share); a process never deployed has nothing there.
        /// </summary>
        public static void DeleteFingerPrintProcess(string jsonString)
        {
            FingerPrintProcess process = Read(jsonString);
            if (process.IsDeployed != 1)
            {
                return;
            }
            SCCMServer server = GetServer(process);
            if (!string.IsNullOrEmpty(process.AdvertisementID))
            {
                WMIHelper.RemoveWMIInstance(server, SitePath(process), "SMS_Advertisement",
                    new Dictionary<string, string> { { "AdvertisementID", process.AdvertisementID } });
            }
            if (!string.IsNullOrEmpty(process.PackageID))
            {
                WMIHelper.RemoveWMIInstance(server, SitePath(process), "SMS_Package",
                    new Dictionary<string, string> { { "PackageID", process.PackageID } });
            }
            WMIHelper.RemoveSharedFolder(server, ShareName);
        }

        /// <summary>
        /// Writes the process's fingerprint configuration (the server and account the engine
        /// reports to, the password encrypted) to the engine's configuration file.
        /// </summary>
        public static void UpdateFingerprintConfiguration(string jsonString)
        {
            FingerPrintProcess process = Read(jsonString);
            FingerprintCfg config = process.FingerprintConfig ?? FingerprintCfg.CreateEmpty();
            config.ConfigurationFilePath = ConstMgr.FingerPrint.FILEPATH_CONF;
            Directory.CreateDirectory(ConstMgr.FingerPrint.FILEPATH_BASE);
            File.WriteAllText(ConstMgr.FingerPrint.FILEPATH_CONF, CommonUtil.JsonFormateSerializer(EncryptUtil.EncryptObject(config)));
        }

        /// <summary>
        /// Copies the engine and its configuration file, those that exist, into the web folder
        /// baseDirectory, where the clients download them.
        /// </summary>
        public static void CopyPackageToWebServer(string jsonString, string baseDirectory)
        {
            Read(jsonString);
            Directory.CreateDirectory(baseDirectory);
            foreach (string file in new[] { ConstMgr.FingerPrint.FILEPATH_EXE, ConstMgr.FingerPrint.FILEPATH_CONF })
            {
                if (File.Exists(file))
                {
                    File.Copy(file, Path.Combine(baseDirectory, Path.GetFileName(file)), true);
                }
            }
        }

        /// <summary>
        /// Deploys the process to the site server: shares the package folder, makes the package
        /// and its program, sends it to the new distribution points (removing it from those
        /// dropped) and advertises it to the collection. The process comes back as JSON, deployed,
        /// or with HAS_ERROR and ERROR_MESSAGE set.
        /// </summary>
        public static string SyncFingerPrint(string jsonString)
        {
            FingerPrintProcess process = Read(jsonString);
            try
            {
                SCCMServer server = GetServer(process);
                string source = WMIHelper.CreateSharedFolder(server, ShareName, process.PackagePath, "SOLDERA Fingerprints package");
                using (WMIConnector connector = new WMIConnector(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, SitePath(process)))
                {
                    if (string.IsNullOrEmpty(process.PackageID))
                    {
                        process.PackageID = KeyOf(connector.CreateInstance("SMS_Package", new Dictionary<string, object>
                        {
                            { "Name", process.PackageName }, { "Version", process.PackageVersion },
                            { "PkgSourceFlag", 2 }, { "PkgSourcePath", source }
                        }));
                        connector.CreateInstance("SMS_Program", new Dictionary<string, object>
                        {
                            { "PackageID", process.PackageID }, { "ProgramName", ProgramName },
                            { "CommandLine", Path.GetFileName(ConstMgr.FingerPrint.FILEPATH_EXE) }
                        });
                    }
                    Dictionary<string, SCCMDistributionPoint> oldPoints = process.DistributionPointOldList ?? new Dictionary<string, SCCMDistributionPoint>();
                    Dictionary<string, SCCMDistributionPoint> newPoints = process.DistributionPointNewList ?? new Dictionary<string, SCCMDistributionPoint>();
                    foreach (SCCMDistributionPoint point in newPoints.Where(p => !oldPoints.ContainsKey(p.Key)).Select(p => p.Value))
                    {
                        connector.CreateInstance("SMS_DistributionPoint", new Dictionary<string, object>
                        {
                            { "PackageID", process.PackageID }, { "ServerNALPath", point.NALPath }, { "SiteCode", point.SiteCode }
                        });
                    }
                    foreach (SCCMDistributionPoint point in oldPoints.Where(p => !newPoints.ContainsKey(p.Key)).Select(p => p.Value))
                    {
                        connector.RemoveInstance("SMS_DistributionPoint", new Dictionary<string, string>
                        {
                            { "PackageID", process.PackageID }, { "ServerNALPath", point.NALPath }
                        });
                    }
                    if (string.IsNullOrEmpty(process.AdvertisementID))
                    {
                        process.AdvertisementID = KeyOf(connector.CreateInstance("SMS_Advertisement", new Dictionary<string, object>
                        {
                            { "AdvertisementName", process.AdvertisementName }, { "CollectionID", process.AdvertisementCollectionID },
                            { "PackageID", process.PackageID }, { "ProgramName", ProgramName },
                            { "IncludeSubCollection", process.AdvertisementIncludeSubCollection == 1 },
                            { "PresentTime", ManagementDateTimeConverter.ToDmtfDateTime(process.StartDateTime) },
                            { "ExpirationTime", ManagementDateTimeConverter.ToDmtfDateTime(process.EndDateTime) },
                            { "ExpirationTimeEnabled", process.NoExpire != 1 }
                        }));
                    }
                    process.DistributionPointOldList = newPoints;
                }
                process.IsDeployed = 1;
                SetError(process, null);
            }
            catch (Exception ex)
            {
                SetError(process, ex);
            }
            return CommonUtil.JsonSerializer(process);
        }

        #endregion

        #region Helpers

        private static FingerPrintProcess Read(string jsonString)
        {
            FingerPrintProcess process = CommonUtil.JsonDeserialize<FingerPrintProcess>(jsonString);
            if (process == null)
            {
                throw new ArgumentException("No fingerprint process is given.");
            }
            return process;
        }

        /// <summary>
        /// The site server of the process; Windows authentication when no account is given.
        /// </summary>
        private static SCCMServer GetServer(FingerPrintProcess process)
        {
            FingerprintCfg config = process.FingerprintConfig;
            if (config == null || string.IsNullOrWhiteSpace(config.ServerName))
            {
                throw new ArgumentException("The process names no Configuration Manager server.");
            }
            return new SCCMServer
            {
                IPAddress = config.ServerName,
                UserName = config.WindowsUserName ?? "",
                UserPassword = config.WindowsUserPassword ?? "",
                WindowsAuthentication = string.IsNullOrEmpty(config.WindowsUserName),
                SiteCode = config.SiteCode,
                SiteName = config.SiteName
            };
        }

        private static string SitePath(FingerPrintProcess process)
        {
            return SmsPath + @"\site_" + process.FingerprintConfig.SiteCode;
        }

        /// <summary>
        /// The key of a new instance from its path, e.g. SMS_Package.PackageID="ABC00012" gives
        /// ABC00012.
        /// </summary>
        private static string KeyOf(string path)
        {
            int equals = path.LastIndexOf('=');
            return equals < 0 ? path : path.Substring(equals + 1).Trim('"');
        }

        private static void SetError(FingerPrintProcess process, Exception error)
        {
            if (error != null)
            {
                SOLDERALogger.WEB.Error(error);
            }
            process.HasError = error == null ? 0 : 1;
            process.ErrorMessage = error == null ? "" : error.Message;
        }

        #endregion
    }
}
