/*
 * Holds the program's string constants together with lookup tables that turn those codes into
 * display text. ConstBase owns one two-level table, keyTable: each outer key is a group name (the
 * AS_ constants), and its value is an inner DataItem that maps a code to its text. Each nested
 * subclass with a constructor fills keyTable there, group by group, and most expose a lazily
 * created shared Instance, so a label is read as, for example,
 * JobProcess.Instance.ValueOfKey(AS_JOB_TYPE, JOB_TYPE_FP). ServerInfo and UserRight add no
 * groups. ValueOfKey returns a code unchanged when its group has no entry for it, so unregistered
 * codes pass through as raw strings.
 */
using System;
using torsatra.Common.Model;
using torsatra.Common.Util;
using System.IO;

namespace torsatra.Common.Const
{
    /// <summary>
    /// 定数クラスをマネージするクラス
    /// </summary>
    public class ConstMgr
    {
        /// <summary>
        /// 各定数クラスでの基底クラス
        /// </summary>
        public class ConstBase
        {
            /// <summary>
            /// Keyを指定しHashtableを取得
            /// </summary>
            /// <param name="asKey"></param>
            /// <returns></returns>
            public torsatra.Common.Model.DataItem GetConstKeyByAsKey(string asKey)
            {
                // Reads the outer entry for the group name asKey and casts its Value to DataItem.
                // This relies on each outer entry being added through keyTable.SetData(group,
                // innerDataItem), as every constructor in this file does. The inner table is
                // handed back as-is from the outer entry; no copy is made here.
                torsatra.Common.Model.DataItem hashTable = (torsatra.Common.Model.DataItem)keyTable[asKey].Value;
                return hashTable;
            }

            /// <summary>
            /// Keyに対するKey配列を取得をする
            /// </summary>
            /// <param name="asKey"></param>
            /// <returns></returns>
            public string[] MaskKeysByAsKey(string asKey)
            {
                // Does the same group lookup as GetConstKeyByAsKey, then flattens the inner
                // table's codes into a string array via DataKeyToArray. For Schedule.AS_WEEK_INDEX
                // this gives the five codes "1", "2", "3", "4" and "-1", in whatever order
                // DataItem reports them.
                torsatra.Common.Model.DataItem h = (torsatra.Common.Model.DataItem)keyTable[asKey].Value;
                return h.DataKeyToArray();
            }

            /// <summary>
            /// 指定BASE_IDから1対のData配列を取得する
            /// </summary>
            /// <param name="asKey"></param>
            /// <returns></returns>
            public string[] MaskValueByAsKey(string asKey)
            {
                // Companion of MaskKeysByAsKey for the same group. It returns the inner table's
                // display texts via DataValueToStrArray instead of its codes. For
                // Schedule.AS_TIME_UNIT it yields two texts, "Hours" and "Days", because only
                // those two units are registered in that group.
                torsatra.Common.Model.DataItem h = (torsatra.Common.Model.DataItem)keyTable[asKey].Value;
                return h.DataValueToStrArray();
            }

            /// <summary>
            /// キャストを実施する
            /// </summary>
            /// <param name="obj">キャスト対象obj</param>
            /// <returns>String文字列</returns>
            protected static string CoverToString(object obj)
            {
                // Every text that leaves ValueOfKey passes through here. The stored value and the
                // fallback key are both turned into a string by the same CommonUtil conversion
                // rather than by a direct cast.
                return CommonUtil.GetObjTranNull<string>(obj);
            }

            /// <summary>
            /// Keyの値を取得する
            /// </summary>
            /// <param name="asKey"></param>
            /// <param name="findKey"></param>
            /// <returns></returns>
            public string ValueOfKey(string asKey, string findKey)
            {
                // Two-step lookup: GetConstKeyByAsKey selects the group's inner table, then the
                // inner indexer finds the entry for findKey. Example:
                // JobProcess.Instance.ValueOfKey(AS_JOB_TYPE, JOB_TYPE_FP) finds "FINGER_PRINT" in
                // the job type table and returns "Finger Print".
                torsatra.Common.Model.SandData vlaue = GetConstKeyByAsKey(asKey)[findKey];
                // A null entry means the inner table holds nothing for findKey. The method then
                // falls back to the key instead of reading Value, which it could not do on a null
                // entry.
                if(vlaue != null)
                {
                    // The value stored by the constructor's SetData call is converted to a string
                    // and returned.
                    return CoverToString(vlaue.Value);
                }
                else
                {
                    // The fallback returns the requested code itself, so an unregistered code
                    // appears raw. Example: ValueOfKey(AS_JOB_TYPE, JOB_TYPE_TEST) returns "TEST",
                    // because the job type table registers no text for that code.
                    return CoverToString(findKey);
                }
            }

            /// <summary>
            /// 各定数Table
            /// </summary>
            protected Common.Model.DataItem keyTable = new Model.DataItem();
        }       

        /// <summary>
        /// パッケージ定数クラス
        /// </summary>
        public class SOLDERAPackage : ConstMgr.ConstBase
        {
            /// <summary>
            /// A group name constant becomes an outer key of keyTable only once a constructor
            /// registers it. Of the group names in this class, the constructor below registers only
            /// AS_SCCM_CONFIG, so AS_PACKAGE_RESOURCE names no table here.
            /// </summary>
            public const string AS_PACKAGE_RESOURCE = "PACKAGE_RESOURCE";

            public const string AS_SCCM_CONFIG = "SCCM_CONFIG";
            /// <summary>
            /// These config names are codes, not display text. In the AS_SCCM_CONFIG table only the
            /// light and full names get a label, so ValueOfKey(AS_SCCM_CONFIG,
            /// NCM_TRIAL_EXTRACTOR_CONFIG) returns "ncm.sccm.trial.extractor.config" unchanged.
            /// </summary>
            public const string NCM_TRIAL_EXTRACTOR_CONFIG = "ncm.sccm.trial.extractor.config";
            public const string NCM_LIGHT_EXTRACTOR_CONFIG = "ncm.sccm.light.extractor.config";
            public const string NCM_FULL_EXTRACTOR_CONFIG = "ncm.sccm.full.extractor.config";

            /// <summary>
            /// These names have no entry in any table of this class, so a lookup through ValueOfKey
            /// returns each of them as given.
            /// </summary>
            public const string NCM_SOLDERA_EXTRACTOR_CONFIG = "ncm.soldera.extractor.config";
            public const string NCM_SOLDERA_LOADER_CONFIG = "ncm.soldera.SqlSvr.loader.config";

            public const string NCM_VALIDATION_EXTRACTOR_CONFIG = "ncm.validation.extractor.config";
            public const string NCM_VALIDATION_LOADER_CONFIG = "ncm.validation.loader.config";

            /// <summary>
            /// Backing field for Instance. It stays null until Instance is first read.
            /// </summary>
            static SOLDERAPackage _instance;
            public static SOLDERAPackage Instance
            {
                get
                {
                    // Lazy creation: the constructor, and with it the table build, runs on the
                    // first read of Instance. Later reads return the same object, so every caller
                    // that uses Instance shares its keyTable.
                    if (_instance == null)
                    {
                        _instance = new SOLDERAPackage();
                    }
                    return _instance;
                }
            }
            /// <summary>
            /// The constructor is public, so new SOLDERAPackage() also works and builds its own
            /// separate keyTable. Such an object is not the one that Instance returns.
            /// </summary>
            public SOLDERAPackage()
            {
                // The inner table is filled first and then attached under AS_SCCM_CONFIG.
                // ValueOfKey and the Mask methods can reach this group only through that final
                // SetData call.
                DataItem hashTableN = new DataItem();
                hashTableN.SetData(NCM_LIGHT_EXTRACTOR_CONFIG, "SCCM light(MSSQL)");
                hashTableN.SetData(NCM_FULL_EXTRACTOR_CONFIG, "SCCM Full(MSSQL)");
                keyTable.SetData(AS_SCCM_CONFIG, hashTableN);
            }
        }

        /// <summary>
        /// Path properties for a Fingerprints folder under the install path, plus one group,
        /// AS_FILEPATH, that maps each full path to a short kind label.
        /// </summary>
        public class FingerPrint : ConstMgr.ConstBase
        {
            public const string AS_FILEPATH = "FILEPATH";
            static FingerPrint _instance;
            /// <summary>
            /// Recomputed on every read from FileUtil.GetInstallPath() with Path.Combine.
            /// FILEPATH_CONF and FILEPATH_EXE therefore follow whatever the install path is at the
            /// moment they are read.
            /// </summary>
            public static string FILEPATH_BASE
            {
                get
                {
                    return Path.Combine(FileUtil.GetInstallPath(), "Fingerprints");
                }
            }
            public static string FILEPATH_CONF
            {
                get
                {
                    // Joined by string concatenation with a literal backslash separator. If
                    // FILEPATH_BASE is B, the result is B followed by \Fingerprints.conf.
                    return FILEPATH_BASE + @"\Fingerprints.conf";
                }
            }
            public static string FILEPATH_EXE
            {
                get
                {
                    // Built the same way as FILEPATH_CONF, with a literal backslash and the file
                    // name Fingerprints.exe appended to FILEPATH_BASE.
                    return FILEPATH_BASE + @"\Fingerprints.exe";
                }
            }
            
            public static FingerPrint Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        // Lazy creation on first read. Because the constructor reads the path
                        // properties, the install path is resolved at this moment for the shared
                        // instance.
                        _instance = new FingerPrint();
                    }
                    return _instance;
                }
            }
            /// <summary>
            /// The inner keys are full paths, evaluated when this constructor runs, not relative
            /// names. If GetInstallPath() returns P, the keys are Path.Combine(P, "Fingerprints") +
            /// "\Fingerprints.conf", mapped to "Config", and the same folder + "\Fingerprints.exe",
            /// mapped to "Exe". The key strings are fixed once here, so a later change of install
            /// path does not update them.
            /// </summary>
            public FingerPrint()
            {
               
                DataItem hashTableN = new DataItem();
                hashTableN.SetData(FILEPATH_CONF,"Config");
                hashTableN.SetData(FILEPATH_EXE, "Exe");
                keyTable.SetData(AS_FILEPATH, hashTableN);
            }
        }

        /// <summary>
        /// Holds only product name strings. It defines no Instance and no constructor, so it adds
        /// no groups to its inherited keyTable.
        /// </summary>
        public class ServerInfo : ConstMgr.ConstBase
        {
            public const string PRODUCTION_NAME_NORMALIZE = "SOLDERA Data Platform";
            public const string PRODUCTION_NAME_ANALYZE = "SOLDERA User Console";
            public const string PRODUCTION_SOLDERA_ANALYZE = "SOLDERA Analyze";
        }

        /// <summary>
        /// Provides a shared Instance like the other classes, but its constructor below registers
        /// no groups.
        /// </summary>
        public class UserRight : ConstMgr.ConstBase
        {
            static UserRight _instance;
            public static UserRight Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new UserRight();
                    }
                    return _instance;
                }
            }
            /// <summary>
            /// The empty body leaves keyTable as the fresh empty DataItem created by ConstBase.
            /// </summary>
            public UserRight()
            {
            }
        }

        /// <summary>
        /// Each AS_ constant names a group, and the constants after it are that group's codes. Only
        /// some groups get an inner table in the constructor. Others, such as AS_NODE_EXEC_TYPE,
        /// AS_JOB_STATUS and AS_SERVICENOW_STATUS, are plain codes with no registered display text.
        /// </summary>
        public class JobProcess : ConstMgr.ConstBase
        {
            /// <summary>
            /// This group has no table in the constructor. "RETRY" and "CONTINUE" are also the
            /// values of JOB_STATUS_RETRY, JOB_STATUS_CONTINUE and the START_TYPE codes, so a
            /// stored string alone does not show which group it belongs to.
            /// </summary>
            public const string AS_NODE_EXEC_TYPE = "NODE_EXEC_TYPE";
            public const string NODE_EXEC_TYPE_RETRY = "RETRY";
            public const string NODE_EXEC_TYPE_CONTINUE = "CONTINUE";
            public const string NODE_EXEC_TYPE_BASE = "BASE";

            /// <summary>
            /// Six of these seven codes get a label in the AS_JOB_TYPE table. JOB_TYPE_TEST does
            /// not, so ValueOfKey returns "TEST" for it.
            /// </summary>
            public const string AS_JOB_TYPE = "JOB_TYPE";
            public const string JOB_TYPE_NORMALIZE = "NORMALIZE";
            public const string JOB_TYPE_SYNCHRONIZE = "SYNCHRONIZE";
            public const string JOB_TYPE_NCM = "NCM";
            public const string JOB_TYPE_FP = "FINGER_PRINT";
            public const string JOB_TYPE_MASHUP = "DATA_MASHUP";
            public const string JOB_TYPE_PO = "PURCHASE_ORDER";
            public const string JOB_TYPE_TEST = "TEST";

            public const string AS_COMBINE_DEDUPING_KEY = "COMBINE_DEDUPING_KEY";
            /// <summary>
            /// Both codes are labelled in the AS_COMBINE_DEDUPING_KEY table. The SERNUM label
            /// reuses SERIAL_DEDUPING_KEY, so it reads "Serial Number".
            /// </summary>
            public const string COMBINE_DEDUPING_KEY_HOSTNAME = "HOSTNAME";
            public const string COMBINE_DEDUPING_KEY_SERNUM = "SERNUM";

            /// <summary>
            /// The AS_DATABASE_TYPE table labels six types: MSSQL, Oracle, DB2, MySQL, Postgres and
            /// Sybase. OTHER, API, FILE, ZIP, XSF, CASPERAPI, ILMTAPI and Athena have no entry, so
            /// ValueOfKey returns each of them as its code.
            /// </summary>
            public const string AS_DATABASE_TYPE = "DATABASE_TYPE";
            public const string DATABASE_TYPE_MSSQL = "MsSqlServer";
            public const string DATABASE_TYPE_ORACLE = "Oracle";
            public const string DATABASE_TYPE_DB2 = "DB2";
            public const string DATABASE_TYPE_MYSQL = "MySQL";
            public const string DATABASE_TYPE_POSTGRES = "Postgres";
            public const string DATABASE_TYPE_OTHER = "OTHER";
            public const string DATABASE_TYPE_SYBASE = "Sybase";
            public const string DATABASE_TYPE_API = "API";
            public const string DATABASE_TYPE_FILE = "FILE";
            public const string DATABASE_TYPE_ZIP = "ZIP";
            public const string DATABASE_TYPE_XSF = "XSF";
            public const string DATABASE_TYPE_CASPERAPI = "CASPERAPI";
            public const string DATABASE_TYPE_ILMTAPI = "ILMTAPI";
            public const string DATABASE_TYPE_ATHENA = "Athena";

            public const string AS_METERING_SOFTWARE_TYPE = "METERING_SOFTWARE_TYPE";
            public const string METERING_SOFTWARE_TYPE_TIME = "TIME";
            public const string METERING_SOFTWARE_TYPE_COUNT = "COUNT";

            public const string AS_INVENTORY_MODE = "INVENTORY_MODE";
            public const string INVENTORY_MODE_OVERWRITE_LAST = "OVERWRITE_LAST";
            public const string INVENTORY_MODE_HIST_NORAMLIZE = "NORAMLIZE";
            public const string INVENTORY_MODE_HIST_BI = "ANALYZE";
            public const string INVENTORY_MODE_HIST_NORMALIZE_BI = "NORAMLIZE_ANALYZE";

            public const string AS_TREND_ANALYSIS = "TREND_ANALYSIS";
            public const string TREND_ANALYSIS_WEEK = "SCHEDULE_WEEK";
            public const string TREND_ANALYSIS_MONTH = "SCHEDULE_MONTH";
            public const string TREND_ANALYSIS_QUARTER = "SCHEDULE_QUARTER";
            public const string TREND_ANALYSIS_YEAR = "SCHEDULE_YEAR";

            public const string AS_ANALYSIS_AFTER_UNIT = "ANALYSIS_AFTER_UNIT";
            public const string ANALYSIS_AFTER_UNIT_DAY = "DAY";
            public const string ANALYSIS_AFTER_UNIT_WEEK = "WEEK";
            public const string ANALYSIS_AFTER_UNIT_MONTH = "MONTH";
            public const string ANALYSIS_AFTER_UNIT_YEAR = "YEAR";

            /// <summary>
            /// Each of these four codes is a name and a number joined by a comma, in the form "IT
            /// Discovery Tool,30". The PO_TOOL and MASHUP_TOOL codes below use the same form. None
            /// of them is registered in a table.
            /// </summary>
            public const string DISCOVERY_TOOL_OTHERDB = "IT Discovery Tool,30";
            public const string DISCOVERY_TOOL_OTHERZIP = "IT Discovery Tool,31";
            public const string DISCOVERY_TOOL_SERVICENOW = "IT Discovery Tool,35";
            public const string DISCOVERY_TOOL_HUXSF = "IT Discovery Tool,43";
            /// <summary>
            /// DISCOVERY_CONFIGMGR2007 and DISCOVERY_CONFIGMGR2012 are the keys of the
            /// AS_FINGERPRINT_DISCOVERY_TOOL table. DISCOVERY_SCCM2012 is not registered in any
            /// group.
            /// </summary>
            public const string DISCOVERY_SCCM2012 = "SCCM";
            public const string DISCOVERY_CONFIGMGR2007 = "2007";
            public const string DISCOVERY_CONFIGMGR2012 = "2012";

            public const string PO_TOOL_ZIP = "Purchase Order,31";
            public const string PO_TOOL_FILE = "Purchase Order,34";
            public const string PO_TOOL_DATABASE = "Purchase Order,30";
            
            public const string MASHUP_TOOL_ZIP = "Data Mashup,31";
            public const string MASHUP_TOOL_FILE = "Data Mashup,34";
            public const string MASHUP_TOOL_DATABASE = "Data Mashup,30";                       

            /// <summary>
            /// Codes of the AS_SCCM_DISCOVERY_TOOL table. They share their two labels with the
            /// ConfigMgr codes of another group, but they are keyed by different strings.
            /// </summary>
            public const string AS_SCCM_DISCOVERY_TOOL = "SCCM_DISCOVERY_TOOL";
            public const string DISCOVERY_TOOL_SCCMPLUGIN2007 = "Normalize CM,2";
            public const string DISCOVERY_TOOL_SCCMPLUGIN2012 = "Normalize CM,3";            

            /// <summary>
            /// The AS_DATA_MASHUP_SOURCETYPE table labels DATABASE, FILE and LDAP_AD. ZIP has no
            /// entry there, so ValueOfKey returns "ZIP".
            /// </summary>
            public const string AS_DATA_MASHUP_SOURCETYPE = "DATA_MASHUP_SOURCETYPE";
            public const string DATA_MASHUP_SOURCETYPE_DATABASE = "DATABASE";
            public const string DATA_MASHUP_SOURCETYPE_FILE = "FILE";
            public const string DATA_MASHUP_SOURCETYPE_ZIP = "ZIP";
            public const string DATA_MASHUP_SOURCETYPE_LDAP_AD = "LDAP_AD";

            /// <summary>
            /// These are the same four strings as the mashup source types. AS_DATA_PO_SOURCETYPE
            /// has no table, so only the mashup group carries labels for these values.
            /// </summary>
            public const string AS_DATA_PO_SOURCETYPE = "DATA_PO_SOURCETYPE";
            public const string DATA_PO_SOURCETYPE_DATABASE = "DATABASE";
            public const string DATA_PO_SOURCETYPE_FILE = "FILE";
            public const string DATA_PO_SOURCETYPE_ZIP = "ZIP";
            public const string DATA_PO_SOURCETYPE_LDAP_AD = "LDAP_AD";

            /// <summary>
            /// The AS_PO_CSV_TYPE table holds this single code, labelled with
            /// TABLE_TYPE_PURCHASE_ORDER, so its text reads "PurchaseOrder".
            /// </summary>
            public const string AS_PO_CSV_TYPE = "PO_CSV_TYPE";
            public const string PO_CSV_PURCHASEORDER = "PO_CSV_PURCHASEORDER";

            /// <summary>
            /// All eight codes are labelled in AS_MASHUP_CSV_TYPE. MACHINE and USER are bare words,
            /// while the other six values carry the MASHUP_CSV_ prefix.
            /// </summary>
            public const string AS_MASHUP_CSV_TYPE = "MASHUP_CSV_TYPE";
            public const string MASHUP_CSV_MACHINE = "MACHINE";
            public const string MASHUP_CSV_USER = "USER";
            public const string MASHUP_CSV_SOFTWARE = "MASHUP_CSV_SOFTWARE";
            public const string MASHUP_CSV_HARDWARE = "MASHUP_CSV_HARDWARE";
            public const string MASHUP_CSV_OS = "MASHUP_CSV_OS";
            public const string MASHUP_CSV_CPU = "MASHUP_CSV_CPU";
            public const string MASHUP_CSV_MANUFACTURER = "MASHUP_CSV_MANUFACTURER";
            public const string MASHUP_CSV_OTHER = "MASHUP_CSV_OTHER";

            /// <summary>
            /// All six are labelled in AS_CONFIG_FILE_TYPE. The two BASELINE codes are shown as
            /// "Catalog" configs.
            /// </summary>
            public const string AS_CONFIG_FILE_TYPE = "CONFIG_FILE_TYPE";
            public const string CONFIG_FILE_TYPE_EXTRACTOR_TASK = "EXTRACTOR_TASK";
            public const string CONFIG_FILE_TYPE_LOAD_TASK = "LOAD_TASK";
            public const string CONFIG_FILE_TYPE_EXTRACTOR_BASELINE = "EXTRACTOR_BASELINE";
            public const string CONFIG_FILE_TYPE_LOAD_BASELINE = "LOAD_BASELINE";
            public const string CONFIG_FILE_TYPE_EXTRACTOR_MASHUP = "EXTRACTOR_MASHUP";
            public const string CONFIG_FILE_TYPE_LOAD_MASHUP = "LOAD_MASHUP";

            /// <summary>
            /// The AS_FINGERPRINT_DISCOVERY_TOOL table is filled with DISCOVERY_CONFIGMGR2007/2012,
            /// not with the EXTRACTOR_CONFIG codes declared after it.
            /// ValueOfKey(AS_FINGERPRINT_DISCOVERY_TOOL, EXTRACTOR_CONFIG_FULL) therefore returns
            /// the key itself, "Full".
            /// </summary>
            public const string AS_FINGERPRINT_DISCOVERY_TOOL = "FINGERPRINT_DISCOVERY_TOOL";
            public const string EXTRACTOR_CONFIG_TRIAL = "Trial";
            public const string EXTRACTOR_CONFIG_LIGHT_DESKTOP = "Light-Desktop";
            public const string EXTRACTOR_CONFIG_LIGHT = "Light";
            public const string EXTRACTOR_CONFIG_FULL = "Full";

            /// <summary>
            /// The two MOVE_MIGRATION groups have no table. Their codes are the display strings
            /// themselves.
            /// </summary>
            public const string AS_MOVE_MIGRATION_DESKTOP = "MOVE_MIGRATION_DESKTOP";
            public const string MOVE_MIGRATION_DESKTOP_WIN7 = "Windows 7";
            public const string MOVE_MIGRATION_DESKTOP_WIN8 = "Windows 8";

            public const string AS_MOVE_MIGRATION_SERVER = "MOVE_MIGRATION_SERVER";
            public const string MOVE_MIGRATION_SERVER_WIN2007 = "Windows Server 2003";
            public const string MOVE_MIGRATION_SERVER_WIN2008 = "Windows Server 2008";
            public const string MOVE_MIGRATION_SERVER_WIN2012 = "Windows Server 2012";                        
            
            /// <summary>
            /// Job status codes have no table in this class, so ValueOfKey returns them unchanged.
            /// "RETRY", "CONTINUE" and "ERROR" also appear as values in other groups.
            /// </summary>
            public const string AS_JOB_STATUS = "JOB_STATUS";
            public const string JOB_STATUS_HIDDEN = "HIDDEN";
            public const string JOB_STATUS_READY = "READY";
            public const string JOB_STATUS_RETRY = "RETRY";
            public const string JOB_STATUS_CONTINUE = "CONTINUE";
            public const string JOB_STATUS_RUNNING = "RUNNING";
            public const string JOB_STATUS_ERROR = "ERROR";
            public const string JOB_STATUS_CANCEL = "CANCEL";
            public const string JOB_STATUS_CANCELING = "CANCELING";
            public const string JOB_STATUS_FINISH = "FINISH";
            public const string JOB_STATUS_TIMEOUT = "TIMEOUT";
            public const string JOB_STATUS_REBOOT = "REBOOT";
            
            public const string AS_NODE_TYPE = "NODE_TYPE";
            public const string NODE_TYPE_FLOW = "FLOW";
            public const string NODE_TYPE_ITEM = "ITEM";            

            /// <summary>
            /// ServiceNow status codes have no table in this class. They serve only as fixed
            /// strings.
            /// </summary>
            public const string AS_SERVICENOW_STATUS = "SERVICENOW_STATUS";
            public const string SERVICENOW_STATUS_JOBIDNOTFOUND = "JOBIDNOTFOUND";
            public const string SERVICENOW_STATUS_COMPLETE = "COMPLETE";
            public const string SERVICENOW_STATUS_COMPLETEWITHERRORS = "COMPLETEWITHERRORS";
            public const string SERVICENOW_STATUS_INPROGRESS = "INPROGRESS";
            public const string SERVICENOW_STATUS_INPROGRESSWITHERRORS = "INPROGRESSWITHERRORS";
            public const string SERVICENOW_STATUS_DATETIMENOTFOUND = "DATETIMENOTFOUND";
            public const string SERVICENOW_STATUS_NOTSTARTED = "NOTSTARTED";
            public const string SERVICENOW_STATUS_INVALIDDATALOCATIONVALUE = "INVALIDDATALOCATIONVALUE";
            public const string SERVICENOW_STATUS_NORMALIZATIONJOBSARERUNNING = "NORMALIZATIONJOBSARERUNNING";
            public const string SERVICENOW_STATUS_COULDNOTFINDSCHEDULEDJOB = "COULDNOTFINDSCHEDULEDJOB";
            public const string SERVICENOW_STATUS_EXPORTING = "EXPORTING";
            public const string SERVICENOW_STATUS_IMPORTING = "IMPORTING";
            public const string SERVICENOW_STATUS_MIDSERVERPROCESSING = "MIDSERVERPROCESSING";
            public const string SERVICENOW_STATUS_CANCELREQUESTED = "CANCELREQUESTED";
            public const string SERVICENOW_STATUS_CANCELLED = "CANCELLED";
            public const string SERVICENOW_STATUS_ERROR = "ERROR";

            public const string AS_DISTRIBUTION_MODE = "DISTRIBUTION_MODE";
            /// <summary>
            /// These two groups are int constants. The keyTable keys registered in this file are
            /// strings, and no table is registered for either group.
            /// </summary>
            public const int DISTRIBUTION_MODE_AUTO = 0;
            public const int DISTRIBUTION_MODE_MANUAL = 1;

            public const string AS_RECURRENCE_PATTERN = "RECURRENCE_PATTERN";
            /// <summary>
            /// Recurrence values run from 0 for none to 3 for custom.
            /// </summary>
            public const int RECURRENCE_PATTERN_NONE = 0;
            public const int RECURRENCE_PATTERN_WEEKLY = 1;
            public const int RECURRENCE_PATTERN_MONTHLY = 2;
            public const int RECURRENCE_PATTERN_CUSTOM = 3;

            /// <summary>
            /// AS_SYS_FILE_TYPE labels six of these seven codes. NORMALIZE_STATISTICS has no entry.
            /// </summary>
            public const string AS_SYS_FILE_TYPE = "SYS_FILE_TYPE";
            public const string SYS_FILE_TYPE_UNMATCH = "UNMATCH";
            public const string SYS_FILE_TYPE_RESULT = "RESULT";
            public const string SYS_FILE_TYPE_EXCEL = "EXCEL";
            public const string SYS_FILE_TYPE_CATALOG = "CATALOG";
            public const string SYS_FILE_TYPE_TUS_DOWNLAOD = "TUS_DOWNLAOD";
            public const string SYS_FILE_TYPE_UPDATE_FILE = "UPDATE_FILE";
            public const string SYS_FILE_TYPE_NORMALIZE_STATISTICS = "NORMALIZE_STATISTICS";
            
            /// <summary>
            /// AS_SYS_FILE_STATUS labels four of these five codes. REBOOT has no entry and is
            /// returned as "REBOOT".
            /// </summary>
            public const string AS_SYS_FILE_STATUS = "SYS_FILE_STATUS";
            public const string SYS_FILE_STATUS_INVALID = "INVALID";
            public const string SYS_FILE_STATUS_CREATED = "CREATED";
            public const string SYS_FILE_STATUS_PROCESSING = "PROCESSING";
            public const string SYS_FILE_STATUS_NONE = "NONE";
            public const string SYS_FILE_STATUS_REBOOT = "REBOOT";

            public const string AS_CATALOG_ENABLE_TYPE = "CATALOG_ENABLE_TYPE";
            /// <summary>
            /// The two catalog groups below have no table. Their values are used as given, for
            /// example CATALOG_AUTO is "FULL" and CATALOG_MANUAL is "yes".
            /// </summary>
            public const string CATALOG_USE_SSL = "SSL";
            public const string CATALOG_USE_HTTP = "HTTP";

            public const string AS_CATALOG_UPDATE_TYPE = "CATALOG_UPDATE_TYPE";
            public const string CATALOG_AUTO = "FULL";
            public const string CATALOG_MANUAL = "yes";

            /// <summary>
            /// AS_XACTION maps each of these ten codes to a text. Most texts are bracketed
            /// "[ETL_STATUS=...]" strings.
            /// </summary>
            public const string AS_XACTION = "XACTION";
            public const string XACTION_BACKTGROUND_SUCC = "BACKGROUND";
            public const string XACTION_COMPLETED = "COMPLETED";
            public const string XACTION_PURGED = "PURGED";
            public const string XACTION_FAILED = "FAILED";               
            public const string XACTION_NOTEXIST = "NOTEXIST";
            public const string XACTION_ERROR = "ERROR";
            public const string XACTION_UNKNOWN = "UNKNOWN";
            public const string XACTION_RUNNING = "RUNNING";
            public const string XACTION_OTHER = "OTHER";
            public const string XACTION_NA = "NA";
            
            /// <summary>
            /// Group with a single code, SUCC, labelled "Success".
            /// </summary>
            public const string AS_XACTION_TEST = "XACTION_TEST";
            public const string XACTION_TEST_SUCC = "SUCC";

            /// <summary>
            /// Plain names outside any group. No table refers to them.
            /// </summary>
            public const string CATALOG_ZIP_FILEINFO = "FilesInfoJsonFormateSerializer";
            public const string UPDATE_FILENAME = "Updater.exe";
            
            /// <summary>
            /// Resource-style names ending in .xml, one for SQL Server and one for Oracle. No table
            /// registers them.
            /// </summary>
            public const string NORMALIZE_SQLSVR_STATISTICS_CONFIG_FILE = "torsatra.Server.DAO.SqlSvr.Tech_Norm_Stats.xml";
            public const string NORMALIZE_ORACLE_STATISTICS_CONFIG_FILE = "torsatra.Server.DAO.Oracle.Tech_Norm_Stats.xml";

            /// <summary>
            /// Deletion flag codes. There is no table for this group.
            /// </summary>
            public const string AS_DEL_FLAG = "DEL_FLAG";
            public const string DEL_FLAG_NONE = "NONE";
            public const string DEL_FLAG_CLEAR = "CLEAR";

            /// <summary>
            /// These codes have no AS_ group name and no table.
            /// </summary>
            public const string STATS_EXTRACTION = "EXTRACTION";
            public const string STATS_NORMPROCESS = "NORMPROCESS";
            public const string STATS_STATISTICS = "STATS";
            public const string STATS_MFGRPT = "MFGRPT";
            public const string STATS_HWRPT = "HWRPT";
            public const string STATS_SWRPT = "SWRPT";

            public const string TABLE_TYPE_MASHUP = "Mashup";
            public const string TABLE_TYPE_PURCHASE_ORDER = "PurchaseOrder"; 

            /// <summary>
            /// A verbatim string keeps the backslash literal, so the value is Domain\Hostname. The
            /// hostname label in AS_COMBINE_DEDUPING_KEY writes the same single backslash with the
            /// escape "\\".
            /// </summary>
            public const string HOST_DEDUPING_KEY = @"Domain\Hostname";
            public const string SERIAL_DEDUPING_KEY = "Serial Number";

            /// <summary>
            /// Start type codes have no table. Their CONTINUE and RETRY values match the job status
            /// codes of the same name.
            /// </summary>
            public const string AS_START_TYPE = "START_TYPE";
            public const string START_TYPE_COMMON = "COMMON";
            public const string START_TYPE_CONTINUE = "CONTINUE";
            public const string START_TYPE_RETRY = "RETRY";

            /// <summary>
            /// AS_STEPS_SYNC labels all six codes, including STEPS_SHRINK_SQLEXPRESSLOG, whose name
            /// lacks the SYNC part.
            /// </summary>
            public const string AS_STEPS_SYNC = "STEPS_SYNC";
            public const string STEPS_SYNC_CHECK_LICENSE = "CHECK_LICENSE";
            public const string STEPS_SYNC_DOWNLOADING_FILE = "DOWNLOADING_FILE";
            public const string STEPS_SYNC_PROCESSING_FILE = "PROCESSING_FILE";
            public const string STEPS_SYNC_UPLOADING_UNMATCHED = "UPLOADING_UNMATCHED";
            public const string STEPS_SYNC_UPDATING_SYSTEM = "UPDATING_SYSTEM";
            public const string STEPS_SHRINK_SQLEXPRESSLOG = "SHRINK_SQLEXPRESSLOG";

            /// <summary>
            /// AS_STEPS_NORMALIZE labels twelve of these fourteen codes; FORMAT_INPUT_DATA and
            /// OUTPUT_RESULT_TO_API have no entry. CHECK_LICENSE has the same value as the sync
            /// step, but it sits in a separate inner table, so the two do not clash.
            /// </summary>
            public const string AS_STEPS_NORMALIZE = "STEPS_NORMALIZE";
            public const string STEPS_NORMALIZE_CHECK_LICENSE = "CHECK_LICENSE";
            public const string STEPS_NORMALIZE_INITIALIZING = "INITIALIZING";
            public const string STEPS_NORMALIZE_IMPORTING = "IMPORTING";
            public const string STEPS_NORMALIZE_MAPPING = "MAPPING";
            public const string STEPS_NORMALIZE_GETTING_HISTORY = "GETTING_HISTORY";
            public const string STEPS_NORMALIZE_SAVING_METADATA = "SAVING_METADATA";
            public const string STEPS_NORMALIZE_PUBLISHING = "PUBLISHING";
            public const string STEPS_NORMALIZE_EXPORT_UNMATCHED = "EXPORT_UNMATCHED";
            public const string STEPS_NORMALIZE_EXPORT_RESULTS = "EXPORT_RESULTS";
            public const string STEPS_NORMALIZE_SENDING_TO_SCCM = "SENDING_TO_SCCM";
            public const string STEPS_NORMALIZE_LOAD_ANALYZE = "LOAD_ANALYZE";
            public const string STEPS_NORMALIZE_FORMAT_INPUT_DATA = "FORMAT_INPUT_DATA";
            public const string STEPS_NORMALIZE_OUTPUT_RESULT_TO_API = "OUTPUT_RESULT_TO_API";
            public const string STEPS_NORMALIZE_OUTPUT_FLOWEND_TO_API = "OUTPUT_FLOWEND_TO_API";

            /// <summary>
            /// ON and OFF flag values. There is no table for this group.
            /// </summary>
            public const string AS_AUTO_UPDATE_SOFTWARE = "AUTO_UPDATE_SOFTWARE";
            public const string AUTO_UPDATE_SOFTWARE_ON= "ON";
            public const string AUTO_UPDATE_SOFTWARE_OFF = "OFF";

            /// <summary>
            /// Backing field for Instance. It is null until the first read.
            /// </summary>
            static JobProcess _instance;
            public static JobProcess Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        // The first read runs the constructor, which builds every table below.
                        // Later reads reuse that object.
                        _instance = new JobProcess();
                    }
                    return _instance;
                }
            }
            /// <summary>
            /// Builds one inner DataItem per labelled group and attaches it to keyTable under its
            /// AS_ name. Each block stands alone, so a new group is added by filling a new DataItem
            /// and ending with keyTable.SetData(AS_..., thatItem). The build runs once for each
            /// JobProcess object.
            /// </summary>
            public JobProcess()
            {
                //Steps For synch
                DataItem hashTableStepSync = new DataItem();
                hashTableStepSync.SetData(STEPS_SYNC_CHECK_LICENSE, "Check License");
                hashTableStepSync.SetData(STEPS_SYNC_DOWNLOADING_FILE, "Downloading file");
                hashTableStepSync.SetData(STEPS_SYNC_PROCESSING_FILE, "Processing file");
                hashTableStepSync.SetData(STEPS_SYNC_UPLOADING_UNMATCHED, "Uploading unmatched");
                hashTableStepSync.SetData(STEPS_SYNC_UPDATING_SYSTEM, "Updating System");
                hashTableStepSync.SetData(STEPS_SHRINK_SQLEXPRESSLOG, "Shrink SQLExpress log file");
                keyTable.SetData(AS_STEPS_SYNC, hashTableStepSync);

                //Steps For normalize
                DataItem hashTableStepsNormalize = new DataItem();
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_CHECK_LICENSE, "Check License");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_INITIALIZING, "Initializing");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_IMPORTING, "Importing");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_MAPPING, "Mapping");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_GETTING_HISTORY, "Getting History");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_SAVING_METADATA, "Saving Metadata");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_PUBLISHING, "Publishing");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_EXPORT_UNMATCHED, "Export Unmatched");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_EXPORT_RESULTS, "Export Results");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_SENDING_TO_SCCM, "Sending to SCCM");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_LOAD_ANALYZE, "Load User Console");
                hashTableStepsNormalize.SetData(STEPS_NORMALIZE_OUTPUT_FLOWEND_TO_API, "Collect Normalize Information");
                keyTable.SetData(AS_STEPS_NORMALIZE, hashTableStepsNormalize);

                DataItem htXAction = new DataItem();
                // The BACKGROUND text is a full sentence, while most of the others are tagged ETL
                // status strings. The ERROR text "Error:" ends with a colon.
                htXAction.SetData(XACTION_BACKTGROUND_SUCC, "Job is scheduled for background execution.");
                htXAction.SetData(XACTION_COMPLETED, "[ETL_STATUS=Completed]");
                htXAction.SetData(XACTION_FAILED, "[ETL_STATUS=Failed]");
                htXAction.SetData(XACTION_NOTEXIST, "[ETL_STATUS=Not exist]");
                htXAction.SetData(XACTION_PURGED, "[ETL_STATUS=Purged]");
                htXAction.SetData(XACTION_ERROR, "Error:");
                htXAction.SetData(XACTION_UNKNOWN, "unkown...");
                htXAction.SetData(XACTION_RUNNING, "[ETL_STATUS=Running]");
                htXAction.SetData(XACTION_OTHER, "[ETL_STATUS=Other]");
                htXAction.SetData(XACTION_NA, "[ETL_STATUS=N/A]");
                keyTable.SetData(AS_XACTION, htXAction);

                DataItem htXActionT = new DataItem();
                htXActionT.SetData(XACTION_TEST_SUCC, "Success");
                keyTable.SetData(AS_XACTION_TEST, htXActionT);

                DataItem htJobList = new DataItem();
                // JOB_TYPE_NCM and JOB_TYPE_NORMALIZE get different labels, "Normalize CM" and
                // "Normalize".
                htJobList.SetData(JOB_TYPE_NCM, "Normalize CM");
                htJobList.SetData(JOB_TYPE_NORMALIZE, "Normalize");
                htJobList.SetData(JOB_TYPE_SYNCHRONIZE, "synchronize");
                htJobList.SetData(JOB_TYPE_MASHUP, "Data Mashup");
                htJobList.SetData(JOB_TYPE_FP, "Finger Print");
                htJobList.SetData(JOB_TYPE_PO, "Purchase Order");
                keyTable.SetData(AS_JOB_TYPE, htJobList);

                DataItem htcombineDeduping = new DataItem();
                htcombineDeduping.SetData(COMBINE_DEDUPING_KEY_HOSTNAME, "Hostname (Domain\\Manchine)");
                htcombineDeduping.SetData(COMBINE_DEDUPING_KEY_SERNUM, SERIAL_DEDUPING_KEY);
                keyTable.SetData(AS_COMBINE_DEDUPING_KEY, htcombineDeduping);

                DataItem htDatabaseType = new DataItem();
                // Oracle, DB2, MySQL and Sybase map to themselves, so ValueOfKey returns the code
                // unchanged for them. MSSQL and Postgres get different text.
                htDatabaseType.SetData(DATABASE_TYPE_MSSQL, "MSSQL");
                htDatabaseType.SetData(DATABASE_TYPE_ORACLE, DATABASE_TYPE_ORACLE);
                htDatabaseType.SetData(DATABASE_TYPE_DB2, DATABASE_TYPE_DB2);
                htDatabaseType.SetData(DATABASE_TYPE_MYSQL, DATABASE_TYPE_MYSQL);
                htDatabaseType.SetData(DATABASE_TYPE_POSTGRES, "PostgreSQL");
                htDatabaseType.SetData(DATABASE_TYPE_SYBASE, DATABASE_TYPE_SYBASE);
                keyTable.SetData(AS_DATABASE_TYPE, htDatabaseType);

                DataItem htMetering = new DataItem();
                // The "x" in these texts is stored literally. Nothing in this file replaces it.
                htMetering.SetData(METERING_SOFTWARE_TYPE_TIME, "The application is considered to be used,if run over x minutes,in the last x months.");
                htMetering.SetData(METERING_SOFTWARE_TYPE_COUNT, "If the application is used x time over the past x months");
                keyTable.SetData(AS_METERING_SOFTWARE_TYPE, htMetering);

                DataItem htInventoryMode = new DataItem();
                // All four inventory modes are labelled. HIST_NORAMLIZE and HIST_NORMALIZE_BI
                // differ in both their values and their texts.
                htInventoryMode.SetData(INVENTORY_MODE_OVERWRITE_LAST, "Alwyas overwrite the latest Normalization");
                htInventoryMode.SetData(INVENTORY_MODE_HIST_NORAMLIZE, "Activate Normalization history (Normalize only)");
                htInventoryMode.SetData(INVENTORY_MODE_HIST_BI, "Activate Normalization history (BI only)");
                htInventoryMode.SetData(INVENTORY_MODE_HIST_NORMALIZE_BI, "Activate Normalization history (Normalize + BI)");
                keyTable.SetData(AS_INVENTORY_MODE, htInventoryMode);

                DataItem htTrendAnalysis = new DataItem();
                // All four trend periods are labelled. The codes carry a SCHEDULE_ prefix in their
                // values.
                htTrendAnalysis.SetData(TREND_ANALYSIS_WEEK, "Store the last Normalizeation of each Week");
                htTrendAnalysis.SetData(TREND_ANALYSIS_MONTH, "Store the last Normalizeation of each Month");
                htTrendAnalysis.SetData(TREND_ANALYSIS_QUARTER, "Store the last Normalizeation of each Quarter");
                htTrendAnalysis.SetData(TREND_ANALYSIS_YEAR, "Store the last Normalizeation of each Year");
                keyTable.SetData(AS_TREND_ANALYSIS, htTrendAnalysis);

                DataItem htAnalysisAfterUnit = new DataItem();
                // All four units are labelled with plural-ready texts such as "Day(s)".
                htAnalysisAfterUnit.SetData(ANALYSIS_AFTER_UNIT_DAY, "Day(s)");
                htAnalysisAfterUnit.SetData(ANALYSIS_AFTER_UNIT_WEEK, "Week(s)");
                htAnalysisAfterUnit.SetData(ANALYSIS_AFTER_UNIT_MONTH, "Month(s)");
                htAnalysisAfterUnit.SetData(ANALYSIS_AFTER_UNIT_YEAR, "Year(s)");
                keyTable.SetData(AS_ANALYSIS_AFTER_UNIT, htAnalysisAfterUnit);
                
                DataItem htMashupDataSource = new DataItem();
                htMashupDataSource.SetData(DATA_MASHUP_SOURCETYPE_DATABASE, "Database Connection");
                htMashupDataSource.SetData(DATA_MASHUP_SOURCETYPE_FILE, "File (csv)");
                htMashupDataSource.SetData(DATA_MASHUP_SOURCETYPE_LDAP_AD, "LDAP/AD");
                keyTable.SetData(AS_DATA_MASHUP_SOURCETYPE, htMashupDataSource);

                DataItem CSV_TYPE = new DataItem();
                CSV_TYPE.SetData(MASHUP_CSV_MACHINE, "Machine");
                CSV_TYPE.SetData(MASHUP_CSV_USER, "User");
                CSV_TYPE.SetData(MASHUP_CSV_SOFTWARE, "Software");
                CSV_TYPE.SetData(MASHUP_CSV_HARDWARE, "Hardware");
                CSV_TYPE.SetData(MASHUP_CSV_OS, "OS");
                CSV_TYPE.SetData(MASHUP_CSV_CPU, "CPU");
                CSV_TYPE.SetData(MASHUP_CSV_MANUFACTURER, "Manufacturer");
                CSV_TYPE.SetData(MASHUP_CSV_OTHER, "Other");
                keyTable.SetData(AS_MASHUP_CSV_TYPE, CSV_TYPE);

                DataItem CSV_TYPE_PO = new DataItem();
                // The label is taken from TABLE_TYPE_PURCHASE_ORDER rather than written out.
                CSV_TYPE_PO.SetData(PO_CSV_PURCHASEORDER, TABLE_TYPE_PURCHASE_ORDER);
                keyTable.SetData(AS_PO_CSV_TYPE, CSV_TYPE_PO);

                DataItem CONFIG_FILE_TYPE = new DataItem();
                CONFIG_FILE_TYPE.SetData(CONFIG_FILE_TYPE_EXTRACTOR_TASK, "Task Extractor Config");
                CONFIG_FILE_TYPE.SetData(CONFIG_FILE_TYPE_LOAD_TASK, "Task Load Config");
                CONFIG_FILE_TYPE.SetData(CONFIG_FILE_TYPE_EXTRACTOR_BASELINE, "Catalog Extractor Config");
                CONFIG_FILE_TYPE.SetData(CONFIG_FILE_TYPE_LOAD_BASELINE, "Catalog Load Config");     
                CONFIG_FILE_TYPE.SetData(CONFIG_FILE_TYPE_EXTRACTOR_MASHUP, "Data Mash Up Extractor Config");
                CONFIG_FILE_TYPE.SetData(CONFIG_FILE_TYPE_LOAD_MASHUP, "Data Mash Up Load Config");
                keyTable.SetData(AS_CONFIG_FILE_TYPE, CONFIG_FILE_TYPE);

                DataItem SCCM_DISCOVERY_TOOL = new DataItem();
                // AS_SCCM_DISCOVERY_TOOL and AS_FINGERPRINT_DISCOVERY_TOOL below carry the same
                // two labels under different code sets: "Normalize CM,2" and "Normalize CM,3"
                // here, "2007" and "2012" there.
                SCCM_DISCOVERY_TOOL.SetData(DISCOVERY_TOOL_SCCMPLUGIN2007, "Microsoft System Center (ConfigMgr) 2007");
                SCCM_DISCOVERY_TOOL.SetData(DISCOVERY_TOOL_SCCMPLUGIN2012, "Microsoft System Center (ConfigMgr) 2012");
                keyTable.SetData(AS_SCCM_DISCOVERY_TOOL, SCCM_DISCOVERY_TOOL);

                DataItem htDISCOVERY_TYPE = new DataItem();
                htDISCOVERY_TYPE.SetData(DISCOVERY_CONFIGMGR2007, "Microsoft System Center (ConfigMgr) 2007");
                htDISCOVERY_TYPE.SetData(DISCOVERY_CONFIGMGR2012, "Microsoft System Center (ConfigMgr) 2012");
                keyTable.SetData(AS_FINGERPRINT_DISCOVERY_TOOL, htDISCOVERY_TYPE);

                DataItem htNODE_TYPE = new DataItem();
                // The two node types are labelled; the FLOW label keeps its mixed case "FLow" as
                // stored.
                htNODE_TYPE.SetData(NODE_TYPE_FLOW, "FLow");
                htNODE_TYPE.SetData(NODE_TYPE_ITEM, "Item");
                keyTable.SetData(AS_NODE_TYPE, htNODE_TYPE);

                DataItem htSysFileType = new DataItem();
                // Six of the seven file types declared above are labelled here.
                htSysFileType.SetData(SYS_FILE_TYPE_UNMATCH, "Unmatch");
                htSysFileType.SetData(SYS_FILE_TYPE_RESULT, "Result");
                htSysFileType.SetData(SYS_FILE_TYPE_EXCEL, "Excel");
                htSysFileType.SetData(SYS_FILE_TYPE_CATALOG, "Catalog");
                htSysFileType.SetData(SYS_FILE_TYPE_TUS_DOWNLAOD, "Tus");
                htSysFileType.SetData(SYS_FILE_TYPE_UPDATE_FILE, "UpdateFiles");
                keyTable.SetData(AS_SYS_FILE_TYPE, htSysFileType);

                DataItem htSysFileStatus = new DataItem();
                // Four statuses are registered; SYS_FILE_STATUS_REBOOT is not, so a lookup for it
                // falls back to "REBOOT".
                htSysFileStatus.SetData(SYS_FILE_STATUS_INVALID, "Invalid");
                htSysFileStatus.SetData(SYS_FILE_STATUS_CREATED, "Created");
                htSysFileStatus.SetData(SYS_FILE_STATUS_PROCESSING, "Processing");
                htSysFileStatus.SetData(SYS_FILE_STATUS_NONE, "None");
                keyTable.SetData(AS_SYS_FILE_STATUS, htSysFileStatus);
            }
        }
        
        /// <summary>
        /// スケジュール定数クラス
        /// </summary>
        public class Schedule : ConstMgr.ConstBase
        {
            /// <summary>
            /// AS_TIME_UNIT labels only HOURS and DAYS. WEEKS and MONTHS are returned as their
            /// codes.
            /// </summary>
            public const string AS_TIME_UNIT = "TIME_UNIT";
            public const string TIME_UNIT_HOURS = "HOURS";
            public const string TIME_UNIT_DAYS = "DAYS";
            public const string TIME_UNIT_WEEKS = "WEEKS";
            public const string TIME_UNIT_MONTHS = "MONTHS";

            public const string AS_SCH_TYPE = "SCH_TYPE";
            /// <summary>
            /// Schedule type codes, both labelled in AS_SCH_TYPE.
            /// </summary>
            public const string SCH_TYPE_SIMPLE = "SIMPLE";
            public const string SCH_TYPE_CUSTOM = "CUSTOM";

            public const string AS_CUSTOM_TYPE = "CUSTOM_TYPE";
            /// <summary>
            /// The custom type values carry an SCH_ prefix, and their labels are "Months" and
            /// "Weeks".
            /// </summary>
            public const string CUSTOM_TYPE_MONTHLY = "SCH_MONTHLY";
            public const string CUSTOM_TYPE_WEEKLY = "SCH_WEEKLY";

            public const string AS_MONTH_PATTERN = "MONTH_PATTERN";
            public const string MONTH_PATTERN_ONDAY = "ONDAY";
            public const string MONTH_PATTERN_LASTDAY = "LASTDAY";
            public const string MONTH_PATTERN_WEEKDAY = "WEEKDAY";

            /// <summary>
            /// Week index codes run from "1" to "4", with "-1" for the last week. All five are
            /// labelled in AS_WEEK_INDEX.
            /// </summary>
            public const string AS_WEEK_INDEX = "WEEK_INDEX";
            public const string WEEK_INDEX_FIRST = "1";
            public const string WEEK_INDEX_SECOND = "2";
            public const string WEEK_INDEX_THIRD = "3";
            public const string WEEK_INDEX_FOURTH = "4";
            public const string WEEK_INDEX_LAST = "-1";

            public const string AS_WEEK_DAY = "WEEK_DAY";
            /// <summary>
            /// Day codes run from "0" for Sunday to "6" for Saturday, the same numbering as
            /// System.DayOfWeek. They are kept as strings so that they can serve as inner-table
            /// keys.
            /// </summary>
            public const string WEEK_DAY_SUNDAY = "0";
            public const string WEEK_DAY_MONDAY = "1";
            public const string WEEK_DAY_TUESDAY = "2";
            public const string WEEK_DAY_WEDNESDAY = "3";
            public const string WEEK_DAY_THURSDAY = "4";
            public const string WEEK_DAY_FRIDAY = "5";
            public const string WEEK_DAY_SATURDAY = "6";            

            /// <summary>
            /// Int flags 1 and 0. They are not registered in any table.
            /// </summary>
            public const int ENABLE_SCH_Y = 1;
            public const int ENABLE_SCH_N = 0;

            static Schedule _instance;
            public static Schedule Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        // The first read builds the six schedule groups. Later reads share that
                        // object's keyTable.
                        _instance = new Schedule();
                    }
                    return _instance;
                }
            }
            /// <summary>
            /// Builds six groups: time unit, schedule type, custom type, month pattern, week index
            /// and week day. Each inner table is attached under its AS_ name after it is filled.
            /// </summary>
            public Schedule()
            {
                DataItem htTimeUnit = new DataItem();
                htTimeUnit.SetData(TIME_UNIT_HOURS, "Hours");
                htTimeUnit.SetData(TIME_UNIT_DAYS, "Days");
                keyTable.SetData(AS_TIME_UNIT, htTimeUnit);

                DataItem htSchType = new DataItem();
                htSchType.SetData(SCH_TYPE_SIMPLE, "Simple");
                htSchType.SetData(SCH_TYPE_CUSTOM, "Custom");
                keyTable.SetData(AS_SCH_TYPE, htSchType);

                DataItem htCustomType = new DataItem();
                htCustomType.SetData(CUSTOM_TYPE_MONTHLY, "Months");
                htCustomType.SetData(CUSTOM_TYPE_WEEKLY, "Weeks");
                keyTable.SetData(AS_CUSTOM_TYPE, htCustomType);

                DataItem htMonthPattern = new DataItem();
                htMonthPattern.SetData(MONTH_PATTERN_ONDAY, "On Day");
                htMonthPattern.SetData(MONTH_PATTERN_LASTDAY, "Last Day");
                // The WEEKDAY pattern is labelled "Week"; it pairs with the AS_WEEK_INDEX and
                // AS_WEEK_DAY groups built after it.
                htMonthPattern.SetData(MONTH_PATTERN_WEEKDAY, "Week");
                keyTable.SetData(AS_MONTH_PATTERN, htMonthPattern);

                DataItem htWeekIndex = new DataItem();
                htWeekIndex.SetData(WEEK_INDEX_FIRST, "First");
                htWeekIndex.SetData(WEEK_INDEX_SECOND, "Second");
                htWeekIndex.SetData(WEEK_INDEX_THIRD, "Third");
                htWeekIndex.SetData(WEEK_INDEX_FOURTH, "Fourth");
                htWeekIndex.SetData(WEEK_INDEX_LAST, "Last");
                keyTable.SetData(AS_WEEK_INDEX, htWeekIndex);

                DataItem htWeekDay = new DataItem();
                htWeekDay.SetData(WEEK_DAY_SUNDAY, "Sunday");
                htWeekDay.SetData(WEEK_DAY_MONDAY, "Monday");
                htWeekDay.SetData(WEEK_DAY_TUESDAY, "Tuesday");
                htWeekDay.SetData(WEEK_DAY_WEDNESDAY, "Wednesday");
                htWeekDay.SetData(WEEK_DAY_THURSDAY, "Thursday");
                htWeekDay.SetData(WEEK_DAY_FRIDAY, "Friday");
                htWeekDay.SetData(WEEK_DAY_SATURDAY, "Saturday");
                keyTable.SetData(AS_WEEK_DAY, htWeekDay);

            }
        }

        /// <summary>
        /// Role codes with two tables keyed by the same codes: AS_USER_ROLE for short labels and
        /// AS_USER_ROLE_DESCRIPTION for longer text.
        /// </summary>
        public class UserRoles : ConstMgr.ConstBase
        {
            /// <summary>
            /// AS_USER_ROLE labels four of these seven roles. The three TECHNOPEDIA roles have no
            /// entry and are returned as their codes.
            /// </summary>
            public const string AS_USER_ROLE = "USER_ROLE";
            public const string USER_ROLE_NORMALIZE_ADMIN = "NORMALIZE_ADMIN";
            public const string USER_ROLE_NORMALIZE_READ_ONLY = "NORMALIZE_READ_ONLY";
            public const string USER_ROLE_NORMALIZE_BI_ADMIN = "NORMALIZE_BI_ADMIN";
            public const string USER_ROLE_NORMALIZE_BI_ANALYST = "NORMALIZE_BI_ANALYST";
            public const string USER_ROLE_TECHNOPEDIA_EDITOR = "TECHNOPEDIA_EDITOR";
            public const string USER_ROLE_TECHNOPEDIA_VIEWER = "TECHNOPEDIA_VIEWER";
            public const string USER_ROLE_TECHNOPEDIA_ADMINISTRATOR = "TECHNOPEDIA_ADMIN";            

            /// <summary>
            /// This names the description group. Only three roles have a description there.
            /// </summary>
            public const string AS_USER_ROLE_DESCRIPTION = "USER_ROLE_DESCRIPTION";

            
            static UserRoles _instance;
            public static UserRoles Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new UserRoles();
                    }
                    return _instance;
                }
            }
            public UserRoles()
            {
                DataItem htTimeUnit = new DataItem();
                // NORMALIZE_ADMIN and NORMALIZE_BI_ADMIN both get "SOLDERA Analyze Administrator",
                // so the label alone does not identify the role.
                htTimeUnit.SetData(USER_ROLE_NORMALIZE_ADMIN, "SOLDERA Analyze Administrator");
                htTimeUnit.SetData(USER_ROLE_NORMALIZE_READ_ONLY, "Normalize Read Only");
                htTimeUnit.SetData(USER_ROLE_NORMALIZE_BI_ADMIN, "SOLDERA Analyze Administrator");
                htTimeUnit.SetData(USER_ROLE_NORMALIZE_BI_ANALYST, "SOLDERA Analyze Analyst");
                keyTable.SetData(AS_USER_ROLE, htTimeUnit);

                // NORMALIZE_READ_ONLY has no description. ValueOfKey(AS_USER_ROLE_DESCRIPTION,
                // USER_ROLE_NORMALIZE_READ_ONLY) therefore returns "NORMALIZE_READ_ONLY".
                DataItem htUserRoleDescription = new DataItem();
                htUserRoleDescription.SetData(USER_ROLE_NORMALIZE_ADMIN, "May access Normalize console, execute Normalize, schedule Normalize, execute Synchronize, schedule Synchronize, download Results, access Statistics, access Normalize Settings, modify Normalize Settings, access Catalog Settings, modify Catalog Settings, access Activity Monitor, access Security, modify Security, access Registration, modify Registration.");
                htUserRoleDescription.SetData(USER_ROLE_NORMALIZE_BI_ADMIN, "SOLDERA Analyze Administrator...");
                htUserRoleDescription.SetData(USER_ROLE_NORMALIZE_BI_ANALYST, "SOLDERA Analyze Analyst...");
                keyTable.SetData(AS_USER_ROLE_DESCRIPTION, htUserRoleDescription);
            }
        }

        /// <summary>
        /// Operation type codes, all labelled in one group, AS_OPR_TYPE.
        /// </summary>
        public class UserTrack : ConstMgr.ConstBase
        {
            public const string AS_OPR_TYPE = "OPR_TYPE";
            public const string OPR_TYPE_NORMALIZE_CONSOLE = "NORMALIZE_CONSOLE";
            public const string OPR_TYPE_EXEC_NORMALIZE = "EXEC_NORMALIZE";      
            public const string OPR_TYPE_SCHEDULE_NORMALIZE = "SCHEDULE_NORMALIZE";
            public const string OPR_TYPE_EXEC_SYNCHRONIZE = "EXEC_SYNCHRONIZE";
            public const string OPR_TYPE_SCHEDULE_SYNCHRONIZE = "SCHEDULE_SYNCHRONIZE";
            public const string OPR_TYPE_DOWNLOAD_RESULTS = "DOWNLOAD_RESULTS";
            public const string OPR_TYPE_ACCESS_STATISTICS = "ACCESS_STATISTICS";
            public const string OPR_TYPE_ACCESS_NORMALIZE_SETTINGS = "ACCESS_NORMALIZE_SETTINGS";
            public const string OPR_TYPE_MODIFY_NORMALIZE_SETTINGS = "MODIFY_NORMALIZE_SETTINGS";
            public const string OPR_TYPE_ACCESS_CATALOG_SETTINGS = "ACCESS_CATALOG_SETTINGS";
            public const string OPR_TYPE_MODIFY_CATALOG_SETTINGS = "MODIFY_CATALOG_SETTINGS";
            public const string OPR_TYPE_ACCESS_ACTIVITY_MONITOR = "ACCESS_ACTIVITY_MONITOR";
            public const string OPR_TYPE_ACCESS_SECURITY = "ACCESS_SECURITY";
            public const string OPR_TYPE_MODIFY_SECURITY = "MODIFY_SECURITY";
            public const string OPR_TYPE_ACCESS_REGISTRATION = "ACCESS_REGISTRATION";
            public const string OPR_TYPE_MODIFY_REGISTRATION = "MODIFY_REGISTRATION";
            public const string OPR_TYPE_LOGIN = "LOGIN";
            public const string OPR_TYPE_LOGOUT = "LOGOUT";
            public const string OPR_TYPE_DEPLOY_UPDATESET = "DEPLOY_UPDATESET";
            public const string OPR_TYPE_OFFLINE_SYNC = "OFFLINE_SYNC";
            public const string OPR_TYPE_START_SYNC = "START_SYNC";
            public const string OPR_TYPE_CANCEL_SYNC = "CANCEL_SYNC";
            public const string OPR_TYPE_START_PROCESS = "START_PROCESS";
            public const string OPR_TYPE_CANCEL_PROCESS = "CANCEL_PROCESS";
            public const string OPR_TYPE_UPDATE_CATALOG_SETTINGS = "UPDATE_CATALOG_SETTINGS";
            public const string OPR_TYPE_ACTIVATE_ANALYZE = "ACTIVATE_ANALYZE";
            public const string OPR_TYPE_DESACTIVATE_ANALYZE = "DESACTIVATE_ANALYZE";
            public const string OPR_TYPE_REGISTER_LICENSE = "REGISTER_LICENSE";
            public const string OPR_TYPE_UPDATE_LAN_SETTINGS = "UPDATE_LAN_SETTINGS";
            public const string OPR_TYPE_ACTIVATE_NORMALIZE_CONSOLE = "ACTIVATE_NORMALIZE_CONSOLE";
            public const string OPR_TYPE_DESACTIVATE_NORMALIZE_CONSOLE = "DESACTIVATE_NORMALIZE_CONSOLE";
            public const string OPR_TYPE_ADD_DATASOURCE = "ADD_DATASOURCE";
            public const string OPR_TYPE_CREATE_PROCESS = "CREATE_PROCESS";
            public const string OPR_TYPE_ASSIGN_USER_ROLE = "ASSIGN_USER_ROLE";
            /// <summary>
            /// The stored code is "EIDT_USER_ROLE" and its label is "Edit User Role". Comparisons
            /// with stored values should go through this constant.
            /// </summary>
            public const string OPR_TYPE_EDIT_USER_ROLE = "EIDT_USER_ROLE";
            public const string OPR_TYPE_DELETE_DATASOURCE = "DELETE_DATASOURCE";
            public const string OPR_TYPE_DELETE_PROCESS = "DELETE_PROCESS";
            public const string OPR_TYPE_DELETE_INVENTORY = "DELETE_INVENTORY";
            public const string OPR_TYPE_DELETE_TASK = "DELETE_TASK";
            public const string OPR_TYPE_DELETE_USER_ROLE = "DELETE_USER_ROLE";
            public const string OPR_TYPE_DOWNLOAD_UNMATCHED_DATA = "DOWNLOAD_UNMATCHED_DATA";
            public const string OPR_TYPE_SCHEDULE_PROCESS = "SCHEDULE_PROCESS";
            public const string OPR_TYPE_ENABLE_SCHEDULE = "ENABLE_SCHEDULE";
            public const string OPR_TYPE_DISABLE_SCHEDULE = "DISABLE_SCHEDULE";
            public const string OPR_TYPE_SET_PROCESS_PRIORITIES = "SET_PROCESS_PRIORITIES";
            public const string OPR_TYPE_SHRINK_SQLSERVER_LOGFILE = "SHRINK_SQLSERVER_LOGFILE";
            public const string OPR_TYPE_UPDATE_DATASOURCE_SETTINGS = "UPDATE_DATASOURCE_SETTINGS";
            public const string OPR_TYPE_UPDATE_PROCESS_SETTINGS = "UPDATE_PROCESS_SETTINGS";

            /// <summary>
            /// These two fingerprint codes are declared apart from the others, but they are
            /// labelled in the same AS_OPR_TYPE table.
            /// </summary>
            public const string OPR_TYPE_DELETE_FP_MOF = "DELETE_FP_MOF";
            public const string OPR_TYPE_UPDATE_FP_MOF = "UPDATE_FP_MOF";
            static UserTrack _instance;
            public static UserTrack Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new UserTrack();
                    }
                    return _instance;
                }
            }
            /// <summary>
            /// Every one of the 50 operation constants declared above receives a label, so
            /// ValueOfKey finds a text for each code this class defines.
            /// </summary>
            public UserTrack()
            {
                // The local name htTimeUnit holds operation labels here, not time units.
                DataItem htTimeUnit = new DataItem();
                htTimeUnit.SetData(OPR_TYPE_NORMALIZE_CONSOLE, "Normalize console");
                htTimeUnit.SetData(OPR_TYPE_EXEC_NORMALIZE, "Execute Normalize");
                htTimeUnit.SetData(OPR_TYPE_SCHEDULE_NORMALIZE, "Schedule Normalize");
                htTimeUnit.SetData(OPR_TYPE_EXEC_SYNCHRONIZE, "Execute Synchronize");
                htTimeUnit.SetData(OPR_TYPE_SCHEDULE_SYNCHRONIZE, "Schedule Synchronize");
                htTimeUnit.SetData(OPR_TYPE_DOWNLOAD_RESULTS, "Download Results");
                htTimeUnit.SetData(OPR_TYPE_ACCESS_STATISTICS, "Access Statistics");
                htTimeUnit.SetData(OPR_TYPE_ACCESS_NORMALIZE_SETTINGS, "Access Normalize Settings");
                htTimeUnit.SetData(OPR_TYPE_MODIFY_NORMALIZE_SETTINGS, "Modify Normalize Settings");
                htTimeUnit.SetData(OPR_TYPE_ACCESS_CATALOG_SETTINGS, "Access Catalog Settings");
                htTimeUnit.SetData(OPR_TYPE_MODIFY_CATALOG_SETTINGS, "Modify Catalog Settings");
                htTimeUnit.SetData(OPR_TYPE_ACCESS_ACTIVITY_MONITOR, "Access Activity Monitor");
                htTimeUnit.SetData(OPR_TYPE_ACCESS_SECURITY, "Access Security");
                htTimeUnit.SetData(OPR_TYPE_MODIFY_SECURITY, "Modify Security");
                htTimeUnit.SetData(OPR_TYPE_ACCESS_REGISTRATION, "Access Registration");
                htTimeUnit.SetData(OPR_TYPE_MODIFY_REGISTRATION, "Modify Registration");
                htTimeUnit.SetData(OPR_TYPE_LOGIN, "Login Console");
                htTimeUnit.SetData(OPR_TYPE_LOGOUT, "Logout Console");
                htTimeUnit.SetData(OPR_TYPE_DEPLOY_UPDATESET, "Deploy Updateset");
                htTimeUnit.SetData(OPR_TYPE_OFFLINE_SYNC, "Offline Synchronization");
                htTimeUnit.SetData(OPR_TYPE_START_SYNC, "Start Catalog Synchronization");
                htTimeUnit.SetData(OPR_TYPE_CANCEL_SYNC, "Cancel Catalog Synchronization");
                htTimeUnit.SetData(OPR_TYPE_START_PROCESS, "Start Process");
                htTimeUnit.SetData(OPR_TYPE_CANCEL_PROCESS, "Cancel Process");
                htTimeUnit.SetData(OPR_TYPE_UPDATE_CATALOG_SETTINGS, "Update Catalog Settings");
                htTimeUnit.SetData(OPR_TYPE_ACTIVATE_ANALYZE, "Activate Analyze");
                htTimeUnit.SetData(OPR_TYPE_DESACTIVATE_ANALYZE, "Desactivate Analyze");
                htTimeUnit.SetData(OPR_TYPE_REGISTER_LICENSE, "Register License");
                htTimeUnit.SetData(OPR_TYPE_UPDATE_LAN_SETTINGS, "Update Lan Settings");
                htTimeUnit.SetData(OPR_TYPE_ACTIVATE_NORMALIZE_CONSOLE, "Activate Normalize Console");
                htTimeUnit.SetData(OPR_TYPE_DESACTIVATE_NORMALIZE_CONSOLE, "Desactivate Normalize Console");
                htTimeUnit.SetData(OPR_TYPE_ADD_DATASOURCE, "Add DataSource");
                htTimeUnit.SetData(OPR_TYPE_CREATE_PROCESS, "Create Process");
                htTimeUnit.SetData(OPR_TYPE_ASSIGN_USER_ROLE, "Assign User Role");
                htTimeUnit.SetData(OPR_TYPE_EDIT_USER_ROLE, "Edit User Role");
                htTimeUnit.SetData(OPR_TYPE_DELETE_DATASOURCE, "Delete DataSource");
                htTimeUnit.SetData(OPR_TYPE_DELETE_PROCESS, "Delete Process");
                htTimeUnit.SetData(OPR_TYPE_DELETE_INVENTORY, "Delete Inventory");
                htTimeUnit.SetData(OPR_TYPE_DELETE_TASK, "Delete Task");
                htTimeUnit.SetData(OPR_TYPE_DELETE_USER_ROLE, "Delete User Role");
                htTimeUnit.SetData(OPR_TYPE_DOWNLOAD_UNMATCHED_DATA, "Download Umantched Data");
                htTimeUnit.SetData(OPR_TYPE_SCHEDULE_PROCESS, "Schedule Process");
                htTimeUnit.SetData(OPR_TYPE_ENABLE_SCHEDULE, "Enable Schedule");
                htTimeUnit.SetData(OPR_TYPE_DISABLE_SCHEDULE, "Disable Schedule");
                htTimeUnit.SetData(OPR_TYPE_SET_PROCESS_PRIORITIES, "Set Process Priorities");
                htTimeUnit.SetData(OPR_TYPE_SHRINK_SQLSERVER_LOGFILE, "Shrink Sqlserver log file");
                htTimeUnit.SetData(OPR_TYPE_UPDATE_DATASOURCE_SETTINGS, "Update DataSource Settings");
                htTimeUnit.SetData(OPR_TYPE_UPDATE_PROCESS_SETTINGS, "Update Process Settings");
                htTimeUnit.SetData(OPR_TYPE_DELETE_FP_MOF, "Delete Fingerprints MOF");
                htTimeUnit.SetData(OPR_TYPE_UPDATE_FP_MOF, "Update Fingerprints MOF");

                // All 50 entries are attached in one SetData call under AS_OPR_TYPE, so this is
                // the only group in this class.
                keyTable.SetData(AS_OPR_TYPE, htTimeUnit);
            }
        }
    }
}
