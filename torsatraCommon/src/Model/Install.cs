/*
 * Defines the install-time configuration, XML-serialized under the root element Configuration,
 * together with the enums it uses. Install holds service account data, LDAP settings, a keyed set
 * of SCCM servers, tuning numbers and several nested sections. Most nested sections are created on
 * first read, so callers get an object rather than null. Some numeric and string getters replace
 * out-of-range values with defaults, and since XmlSerializer reads through those getters, a saved
 * file holds the corrected value. GetCentralSite picks one installed server from SCCMServers.
 */
using System;
using System.Xml.Serialization;
using torsatra.Common.Configuration;
using torsatra.Common.Util;

namespace torsatra.Common.Model {
  public enum InstallState {
    Not_Installed,
    Installing,
    Installing_Failed,
    Install_Succeed
  }

  public enum SCCMServerType {
    Start,
    // 中心节点
    Central,
    // 首要节点
    Primary,
    // 二级节点
    Secondary
  }

  public enum InstallWay {
    NEW,
    HISTORY
  }

  /// <summary>
  /// 应用程序的加密认证方式
  /// </summary>
  public enum ApplicationAuth {
    NONE,
    SSL,
    TLS,
    SSOX,
    SSOV3,
    ASDP,
    PingFederate,
    NetIQ
  }

  /// <summary>
  /// LDAP的类型
  /// </summary>
  public enum LDAPType {
    LDAP,
    ActiveDirectory
  }

  [Serializable, XmlRoot("Configuration", IsNullable = false)]
  public class Install {
    public string ServiceUserName { get; set; }
    public string ServiceUserRole { get; set; }

    /// <summary>
    /// This is the plaintext view only. It is XmlIgnore'd and every get and set goes through
    /// ServicePasswordSafe, so the file holds only what EncryptUtil.SafeRSAEncode returns for the
    /// value.
    /// </summary>
    [XmlIgnore]
    public string ServicePassword {
      get { return EncryptUtil.SafeRSADecode(ServicePasswordSafe); }
      set { ServicePasswordSafe = EncryptUtil.SafeRSAEncode(value); }
    }

    /// <summary>
    /// Serialized under the element name ServicePassword, so that element carries the encoded form.
    /// Assign this property directly only with text that is already encoded.
    /// </summary>
    [XmlElement("ServicePassword")]
    public string ServicePasswordSafe { get; set; }

    private LDAPConfig m_ldpConfig = new LDAPConfig();
    public LDAPConfig LDAP { get { return m_ldpConfig; } set { m_ldpConfig = value; } }

    /// <summary>
    /// Created on first read with the plain constructor, so a lazily made Feedback has a null
    /// UploadUrl and a null NormalizeStatistics, unlike Feedback.CreateEmpty. Assigning null only
    /// makes the next read create a fresh instance.
    /// </summary>
    private Feedback m_Feedback;
    public Feedback Feedback {
      get {
        if(m_Feedback == null) {
          m_Feedback = new Feedback();
        }
        return m_Feedback;
      }
      set { m_Feedback = value; }
    }

    /// <summary>
    /// Servers keyed by string. GetCentralSite scans this collection.
    /// </summary>
    private SerializableDictionary<string, SCCMServer> m_SCCMServers = new SerializableDictionary<string, SCCMServer>();
    public SerializableDictionary<string, SCCMServer> SCCMServers { 
      get { return m_SCCMServers; } 
      set { m_SCCMServers = value; } 
    }

    private int m_maxProxyClient = 24;
    public int MaxProxyClient { get { return m_maxProxyClient; } set { m_maxProxyClient = value; } }
    private int m_MOFSync_Timeout_SEC = 1800;
    public int MOFSyncTimeoutSEC { get { return m_MOFSync_Timeout_SEC; } set { m_MOFSync_Timeout_SEC = value; } }
    private int m_wqlRetryTime = 1;
    public int WqlRetryTime { get { return m_wqlRetryTime; } set { m_wqlRetryTime = value; } }
    private int m_OraFetchSize = 10000;
    /// <summary>
    /// Zero or negative stored values read back as 10000. For example, setting 0 reads 10000, and
    /// the XML writer also sees 10000.
    /// </summary>
    public int OraFetchSize { get { return m_OraFetchSize <= 0 ? 10000 : m_OraFetchSize; } set { m_OraFetchSize = value; } }

    private int m_ParallelCount = 4;
    /// <summary>
    /// Values below -1 read back as -1, so setting -7 reads -1. The values -1, 0 and positive
    /// numbers pass through unchanged.
    /// </summary>
    public int ParallelCount { get { return m_ParallelCount < -1 ? -1 : m_ParallelCount; }
                               set { m_ParallelCount = value; }
    }

    private int m_PublishParallel = 1;
    public int PublishParallel { get { return m_PublishParallel; } set { m_PublishParallel = value; } }

    private string m_AUTO_UPDATE_SOFTWARE = "OFF";
    public string AUTO_UPDATE_SOFTWARE {
      // Null, empty or whitespace-only values read as OFF.
      get { return string.IsNullOrWhiteSpace(m_AUTO_UPDATE_SOFTWARE) ? "OFF" : m_AUTO_UPDATE_SOFTWARE;}
      set { m_AUTO_UPDATE_SOFTWARE = value;}
    }

    private int m_BatchCount = 10000;
    /// <summary>
    /// Uses the same clamping as OraFetchSize: anything at or below zero reads as 10000.
    /// </summary>
    public int BatchCount { get { return m_BatchCount <= 0 ? 10000 : m_BatchCount; } set { m_BatchCount = value; } }

    private string m_SCCMVersion = "";
    public string SCCMVersion { get { return m_SCCMVersion; } set {m_SCCMVersion=value;} }
    
    

    private string m_ObjectVersion = "";
    public string ObjectVersion { get { return m_ObjectVersion; } set { m_ObjectVersion = value; } }

    /// <summary>
    /// Stores the enum name as text, NEW by default. The type must be fully qualified here because
    /// inside this class the simple name InstallWay binds to the string property below.
    /// </summary>
    private string m_InstallWay = torsatra.Common.Model.InstallWay.NEW.ToString();
    public string InstallWay { get { return m_InstallWay; } set { m_InstallWay = value; } }

    private string m_Platform = "";
    public string Platform { get { return m_Platform; } set { m_Platform = value; } }

    private int m_StartSMSExecutive_Timeout_SEC = 300;
    public int StartSMSExecutive_Timeout_SEC { get { return m_StartSMSExecutive_Timeout_SEC; } set { m_StartSMSExecutive_Timeout_SEC = value; } }

    private int m_CreateSCCMTable_Timeout_SEC = 600;
    public int CreateSCCMTable_Timeout_SEC { get { return m_CreateSCCMTable_Timeout_SEC; } set { m_CreateSCCMTable_Timeout_SEC = value; } }

    private bool m_DiscExe = false;
    public bool DiscExe {get{return m_DiscExe;} set { m_DiscExe = value;}}
    private bool m_StatsKeywordExec = false;
    public bool StatsKeywordExec {
      get { return m_StatsKeywordExec; } set { m_StatsKeywordExec = value; }
    }
    private bool m_DiscAddremove = true;
    public bool DiscAddremove {
      get { return m_DiscAddremove; }set { m_DiscAddremove = value; }
    }
    private bool m_StatsKeywordAddremove = false;
    public bool StatsKeywordAddremove {
      get { return m_StatsKeywordAddremove; } set { m_StatsKeywordAddremove = value; }
    }
    private bool m_MatchAddremove = false;
    public bool MatchAddremove { get { return m_MatchAddremove; } set { m_MatchAddremove = value; } }
    private bool m_MatchExe = false;
    public bool MatchExe { get { return m_MatchExe; }set { m_MatchExe = value; } }
    private bool m_Isdebug = false;
    /// <summary>
    /// Runtime-only switch. XmlIgnore keeps it out of saved and loaded files, so it starts false
    /// after deserialization.
    /// </summary>
    [XmlIgnore]
    public bool DebugMode { get { return m_Isdebug; }set { m_Isdebug = value; } }

    /// <summary>
    /// Like the other section properties below, the getter creates a default instance whenever the
    /// field is null.
    /// </summary>
    private Normalize m_Normalize;
    public Normalize Normalize { 
      get {
        if(m_Normalize == null) {
          m_Normalize = new Normalize();
        }
        return m_Normalize;
      } 
      set { m_Normalize = value; }
    }
    private ServiceNow m_ServiceNow;
    public ServiceNow ServiceNow {
      get {
        if(m_ServiceNow == null) {
          m_ServiceNow = new ServiceNow();
        }
        return m_ServiceNow;
      }
      set {
        m_ServiceNow = value;
      }
    }
    
    private MappingSp m_MappingSp;
    public MappingSp MappingSp {
      get {
        if(m_MappingSp == null) {
          // The values 1 and the three-suffix list apply only when this getter creates the object.
          // A MappingSp made with its own constructor starts with ParallelCount 4 and an empty
          // postfix list.
          m_MappingSp = new MappingSp { ParallelCount = 1, NonParallelSpPostfixList = "_SYS,_PRI,_GRP" };
        }
        return m_MappingSp;
      }
      set { m_MappingSp = value; }
    }

    private License m_License;
    public License License {
      get {
        if (m_License == null) {
          m_License = new License();
        }
        return m_License;
      }
      set {
        m_License = value;
      }
    }

    private CentralSite m_centralSite;
    public CentralSite CentralSite {
      get {
        if (m_centralSite == null) {
          m_centralSite = new CentralSite();
        }
        return m_centralSite;
      }
      set {
        m_centralSite = value;
      }
    }

    private WebServer m_WebServer;
    public WebServer WebServer {
      get {
        if (m_WebServer == null) {
          m_WebServer = new WebServer();
        }
        return m_WebServer;
      }
      set {
        m_WebServer = value;
      }
    }

    private NormalizeConsole m_normalizeConsole;
    public NormalizeConsole NormalizeConsole {
      get {
        if(m_normalizeConsole == null) {
          m_normalizeConsole = new NormalizeConsole();
        }
        return m_normalizeConsole;
      }
      set {
        m_normalizeConsole = value;
      }
    }

    /// <summary>
    /// Returns the first server, in the dictionary's enumeration order, whose install succeeded and
    /// that is marked Central, has no Parent, or is the only entry. Returns null when none
    /// qualifies. For example, a lone succeeded Primary server with a Parent set is still returned
    /// because Count is 1, while a Central server that is still Installing is skipped.
    /// </summary>
    public SCCMServer GetCentralSite() {
      foreach(var item in SCCMServers) {
        if(item.Value.InstallState == InstallState.Install_Succeed
           && (item.Value.ServerType == SCCMServerType.Central || string.IsNullOrEmpty(item.Value.Parent)
           || SCCMServers.Count == 1)) {
          return item.Value;
        }
      }
      return null;
    }
    
    /// <summary>
    /// Both LastSuccess properties are runtime-only and are never written to the file.
    /// </summary>
    [XmlIgnore]
    public string LastSuccessLdapSetting { get; set; }

    [XmlIgnore]
    public LDAPConfig LastSuccessLdap {get;set;}
  }
}
