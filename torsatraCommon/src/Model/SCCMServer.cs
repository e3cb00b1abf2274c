/*
 * Collects what the program stores about one site server for XML serialization: site identity,
 * credentials, install flags and roots for collections, queries and reports, report settings,
 * management point choices and a SQL connection profile. Each password has a plain property that
 * XmlSerializer ignores and a Safe partner serialized under the plain name, so only SafeEncode
 * output reaches the XML. A few members do more than return a field. MaxSCCMSend and SendInterval
 * fill in defaults on first read, MPPort and MPIsUsingHTTPS copy values from the MPServers entry
 * chosen by MPServerIP, and CreateConnection turns the Conn_ settings into a Connection.
 */
using System;
namespace torsatra.Common.Model
{
	[Serializable]
	[System.Xml.Serialization.XmlRootAttribute(IsNullable=true)]
	public class SCCMServer
	{
		private torsatra.Common.Model.SCCMServerType m_ServerType;
		private torsatra.Common.Model.InstallState m_InstallState;
		private string m_SiteCode;
		private string m_SiteName;
		private string m_ProviderMachine;
		private string m_Parent;
		private string m_IP;
		private string m_UserName;
		private string m_UserPWD;
		private bool m_WindowsAuthentication;
		private uint? m_MaxSCCMSend;
		private int? m_SendInterval;
		private string m_hardwareVersion;
		private string m_softwareVersion;
		private bool m_existingOldVersion;
		private int m_maxProxyClient;
		private bool m_ConsoleExt_Installed;
		private bool m_AgentAssigned;
		private bool m_Selected;
		/// <summary>
		/// Null until assigned, unlike ReportServers and MPServers, which start as empty lists.
		/// </summary>
		private System.Collections.ObjectModel.Collection<string> m_proxyClients;
		private int m_CreateSCCMTable_Timeout_SEC;
		private int m_StartSMSExecutive_Timeout_SEC;
		private bool m_MOFDefined;
		private bool m_Collection_Installed;
		private string m_Collection_Root;
		private string m_Collection_RootText;
		private string m_Collection_NamePrefix;
		private bool m_Query_Installed;
		private string m_Query_Root;
		private string m_Query_RootText;
		private string m_Query_NamePrefix;
		private bool m_Report_Installed;
		private string m_Report_Root;
		private string m_Report_RootText;
		private string m_Report_NamePrefix;
		private string m_Report_ServerIP;
		private string m_Report_Instance;
		private string m_Report_ServiceUrl;
		private string m_Report_Username;
		private bool m_Report_ServiceIsWinAuth;
		private string m_reportDatasourceName;
		private int m_Report_Port;
		private string m_Report_Password_Safe;
		/// <summary>
		/// Selects which MPServers entry GetCurrentMPServer returns. It is matched against
		/// MPServer.Host by exact, case-sensitive comparison.
		/// </summary>
		private string m_MPServerIP;
		/// <summary>
		/// These two fields hold the last port and HTTPS flag copied from the matched MPServers
		/// entry. They keep their old values whenever no entry matches.
		/// </summary>
		private uint m_MPPort;
		private bool m_MPIsUsingHTTPS;
		private string m_conn_Host;
		private string m_conn_Catalog;
		private string m_conn_User;
		private string m_conn_Password;
		private bool m_conn_IsWindowsAuth;
		private bool m_conn_IsUseCurrentUser;
		private string m_conn_ConnectAsUser;
		private string m_conn_ConnectAsUserPassword;
		/// <summary>
		/// The initializers here start ActiveNormalize and the three NamePrefixIsSame flags at true
		/// and the MOF sync timeout at 1800. XmlSerializer runs the constructor first and only
		/// overwrites members whose elements are present, so a file missing these elements keeps
		/// these defaults.
		/// </summary>
		private bool m_ActiveNormalize = true;
		/// <summary>
		/// Starts as an empty collection, so a freshly built instance can be added to without a
		/// null check.
		/// </summary>
		private System.Collections.ObjectModel.Collection<torsatra.Common.Model.SCCMReportServer> m_reportServers = new System.Collections.ObjectModel.Collection<torsatra.Common.Model.SCCMReportServer>();
		private int m_MOFSync_Timeout_SEC = 1800;
		private bool m_Collection_NamePrefixIsSame = true;
		private bool m_Query_NamePrefixIsSame = true;
		private bool m_Report_NamePrefixIsSame = true;
		private System.Collections.Generic.List<MPServer> m_MPServers = new System.Collections.Generic.List<MPServer>();
		/// <summary>
		/// The field initializers above run for this constructor. XmlSerializer needs a public
		/// parameterless constructor to create instances while reading.
		/// </summary>
		public SCCMServer()
		{
		}
		public System.Collections.ObjectModel.Collection<torsatra.Common.Model.SCCMReportServer> ReportServers
		{
			get
			{
				return this.m_reportServers;
			}
			set
			{
				this.m_reportServers = value;
			}
		}
		public bool MOFDefined
		{
			get
			{
				return this.m_MOFDefined;
			}
			set
			{
				this.m_MOFDefined = value;
			}
		}
		public bool Collection_Installed
		{
			get
			{
				return this.m_Collection_Installed;
			}
			set
			{
				this.m_Collection_Installed = value;
			}
		}
		public string Collection_Root
		{
			get
			{
				return this.m_Collection_Root;
			}
			set
			{
				this.m_Collection_Root = value;
			}
		}
		public string Collection_RootText
		{
			get
			{
				return this.m_Collection_RootText;
			}
			set
			{
				this.m_Collection_RootText = value;
			}
		}
		public string Collection_NamePrefix
		{
			get
			{
				return this.m_Collection_NamePrefix;
			}
			set
			{
				this.m_Collection_NamePrefix = value;
			}
		}
		public bool Collection_NamePrefixIsSame
		{
			get
			{
				return this.m_Collection_NamePrefixIsSame;
			}
			set
			{
				this.m_Collection_NamePrefixIsSame = value;
			}
		}
		public bool Query_Installed
		{
			get
			{
				return this.m_Query_Installed;
			}
			set
			{
				this.m_Query_Installed = value;
			}
		}
		public string Query_Root
		{
			get
			{
				return this.m_Query_Root;
			}
			set
			{
				this.m_Query_Root = value;
			}
		}
		public string Query_RootText
		{
			get
			{
				return this.m_Query_RootText;
			}
			set
			{
				this.m_Query_RootText = value;
			}
		}
		public string Query_NamePrefix
		{
			get
			{
				return this.m_Query_NamePrefix;
			}
			set
			{
				this.m_Query_NamePrefix = value;
			}
		}
		public bool Query_NamePrefixIsSame
		{
			get
			{
				return this.m_Query_NamePrefixIsSame;
			}
			set
			{
				this.m_Query_NamePrefixIsSame = value;
			}
		}
		/// <summary>
		/// The Report_ members give one inline report setup: port, URL, server, instance, user,
		/// password, prefix and roots. They sit beside the ReportServers list, and this class does
		/// not copy values between the two.
		/// </summary>
		public int Report_Port
		{
			get
			{
				return this.m_Report_Port;
			}
			set
			{
				this.m_Report_Port = value;
			}
		}
		public string ReportDatasourceName
		{
			get
			{
				return this.m_reportDatasourceName;
			}
			set
			{
				this.m_reportDatasourceName = value;
			}
		}
		public bool Report_Installed
		{
			get
			{
				return this.m_Report_Installed;
			}
			set
			{
				this.m_Report_Installed = value;
			}
		}
		public string Report_Root
		{
			get
			{
				return this.m_Report_Root;
			}
			set
			{
				this.m_Report_Root = value;
			}
		}
		public string Report_RootText
		{
			get
			{
				return this.m_Report_RootText;
			}
			set
			{
				this.m_Report_RootText = value;
			}
		}
		public bool Report_NamePrefixIsSame
		{
			get
			{
				return this.m_Report_NamePrefixIsSame;
			}
			set
			{
				this.m_Report_NamePrefixIsSame = value;
			}
		}
		public string Report_NamePrefix
		{
			get
			{
				return this.m_Report_NamePrefix;
			}
			set
			{
				this.m_Report_NamePrefix = value;
			}
		}
		public string Report_ServiceUrl
		{
			get
			{
				return this.m_Report_ServiceUrl;
			}
			set
			{
				this.m_Report_ServiceUrl = value;
			}
		}
		public string Report_ServerIP
		{
			get
			{
				return this.m_Report_ServerIP;
			}
			set
			{
				this.m_Report_ServerIP = value;
			}
		}
		public string Report_Instance
		{
			get
			{
				return this.m_Report_Instance;
			}
			set
			{
				this.m_Report_Instance = value;
			}
		}
		public string Report_Username
		{
			get
			{
				return this.m_Report_Username;
			}
			set
			{
				this.m_Report_Username = value;
			}
		}
		/// <summary>
		/// Ignored by XmlSerializer. The getter decodes Report_Password_Safe on every read, and the
		/// setter replaces it with SafeEncode output.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string Report_Password
		{
			get
			{
				return torsatra.Common.Util.EncryptUtil.SafeDecode(this.Report_Password_Safe);
			}
			set
			{
				this.Report_Password_Safe = torsatra.Common.Util.EncryptUtil.SafeEncode(value);
			}
		}
		/// <summary>
		/// Serialized under the element name Report_Password, so the XML uses the plain name but
		/// holds the encoded text.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Report_Password")]
		public string Report_Password_Safe
		{
			get
			{
				return this.m_Report_Password_Safe;
			}
			set
			{
				this.m_Report_Password_Safe = value;
			}
		}
		public bool Report_ServiceIsWinAuth
		{
			get
			{
				return this.m_Report_ServiceIsWinAuth;
			}
			set
			{
				this.m_Report_ServiceIsWinAuth = value;
			}
		}
		public int MaxProxyClient
		{
			get
			{
				return this.m_maxProxyClient;
			}
			set
			{
				this.m_maxProxyClient = value;
			}
		}
		/// <summary>
		/// Starts at 1800 from the field initializer. The other two timeouts have no initializer
		/// and start at 0.
		/// </summary>
		public int MOFSyncTimeoutSEC
		{
			get
			{
				return this.m_MOFSync_Timeout_SEC;
			}
			set
			{
				this.m_MOFSync_Timeout_SEC = value;
			}
		}
		public int StartSMSExecutive_Timeout_SEC
		{
			get
			{
				return this.m_StartSMSExecutive_Timeout_SEC;
			}
			set
			{
				this.m_StartSMSExecutive_Timeout_SEC = value;
			}
		}
		public int CreateSCCMTable_Timeout_SEC
		{
			get
			{
				return this.m_CreateSCCMTable_Timeout_SEC;
			}
			set
			{
				this.m_CreateSCCMTable_Timeout_SEC = value;
			}
		}
		/// <summary>
		/// Null until assigned.
		/// </summary>
		public System.Collections.ObjectModel.Collection<string> ProxyClients
		{
			get
			{
				return this.m_proxyClients;
			}
			set
			{
				this.m_proxyClients = value;
			}
		}
		public torsatra.Common.Model.SCCMServerType ServerType
		{
			get
			{
				return this.m_ServerType;
			}
			set
			{
				this.m_ServerType = value;
			}
		}
		public torsatra.Common.Model.InstallState InstallState
		{
			get
			{
				return this.m_InstallState;
			}
			set
			{
				this.m_InstallState = value;
			}
		}
		public string SiteCode
		{
			get
			{
				return this.m_SiteCode;
			}
			set
			{
				this.m_SiteCode = value;
			}
		}
		public string SiteName
		{
			get
			{
				return this.m_SiteName;
			}
			set
			{
				this.m_SiteName = value;
			}
		}
		public string ProviderMachine
		{
			get
			{
				return this.m_ProviderMachine;
			}
			set
			{
				this.m_ProviderMachine = value;
			}
		}
		public string Parent
		{
			get
			{
				return this.m_Parent;
			}
			set
			{
				this.m_Parent = value;
			}
		}
		public string IPAddress
		{
			get
			{
				return this.m_IP;
			}
			set
			{
				this.m_IP = value;
			}
		}
		/// <summary>
		/// A read that finds null stores 1000 and returns it. After the first read the field is
		/// set, so later serialization writes 1000 even if the file never contained it. Setting
		/// null brings the default back on the next read.
		/// </summary>
		public uint? MaxSCCMSend
		{
			get
			{
				if (!this.m_MaxSCCMSend.HasValue)
				{
					this.m_MaxSCCMSend = new uint?((uint)1000);
				}
				return this.m_MaxSCCMSend;
			}
			set
			{
				this.m_MaxSCCMSend = value;
			}
		}
		/// <summary>
		/// Follows the same pattern as MaxSCCMSend with a default of 0: a null field becomes 0 on
		/// first read and stays 0 until it is set.
		/// </summary>
		public int? SendInterval
		{
			get
			{
				if (!this.m_SendInterval.HasValue)
				{
					this.m_SendInterval = new int?(0);
				}
				return this.m_SendInterval;
			}
			set
			{
				this.m_SendInterval = value;
			}
		}
		public string UserName
		{
			get
			{
				return this.m_UserName;
			}
			set
			{
				this.m_UserName = value;
			}
		}
		/// <summary>
		/// Plain view of UserPasswordSafe that XmlSerializer skips. It decodes on each read and
		/// encodes on each write, keeping nothing in between.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string UserPassword
		{
			get
			{
				return torsatra.Common.Util.EncryptUtil.SafeDecode(this.UserPasswordSafe);
			}
			set
			{
				this.UserPasswordSafe = torsatra.Common.Util.EncryptUtil.SafeEncode(value);
			}
		}
		/// <summary>
		/// Carries the encoded password under the XML element name UserPassword.
		/// </summary>
		[System.Xml.Serialization.XmlElement("UserPassword")]
		public string UserPasswordSafe
		{
			get
			{
				return this.m_UserPWD;
			}
			set
			{
				this.m_UserPWD = value;
			}
		}
		public bool WindowsAuthentication
		{
			get
			{
				return this.m_WindowsAuthentication;
			}
			set
			{
				this.m_WindowsAuthentication = value;
			}
		}
		public string HardwareVersion
		{
			get
			{
				return this.m_hardwareVersion;
			}
			set
			{
				this.m_hardwareVersion = value;
			}
		}
		public string SoftwareVersion
		{
			get
			{
				return this.m_softwareVersion;
			}
			set
			{
				this.m_softwareVersion = value;
			}
		}
		public bool ExistingOldVersion
		{
			get
			{
				return this.m_existingOldVersion;
			}
			set
			{
				this.m_existingOldVersion = value;
			}
		}
		public bool ConsoleExt_Installed
		{
			get
			{
				return this.m_ConsoleExt_Installed;
			}
			set
			{
				this.m_ConsoleExt_Installed = value;
			}
		}
		public bool AgentAssigned
		{
			get
			{
				return this.m_AgentAssigned;
			}
			set
			{
				this.m_AgentAssigned = value;
			}
		}
		public bool ActiveNormalize
		{
			get
			{
				return this.m_ActiveNormalize;
			}
			set
			{
				this.m_ActiveNormalize = value;
			}
		}
		public bool Selected
		{
			get
			{
				return this.m_Selected;
			}
			set
			{
				this.m_Selected = value;
			}
		}
		public string MPServerIP
		{
			get
			{
				return this.m_MPServerIP;
			}
			set
			{
				this.m_MPServerIP = value;
			}
		}
		public bool MPIsUsingHTTPS
		{
			get
			{
				MPServer currentMPServer = this.GetCurrentMPServer();
				if (currentMPServer != null)
				{
					this.m_MPIsUsingHTTPS = currentMPServer.IsHttps;
				}
				return this.m_MPIsUsingHTTPS;
			}
		}
		public uint MPPort
		{
			get
			{
				MPServer currentMPServer = this.GetCurrentMPServer();
				if (currentMPServer != null)
				{
					this.m_MPPort = currentMPServer.Port;
				}
				return this.m_MPPort;
			}
		}
		/// <summary>
		/// Returns the first MPServers entry whose Host equals MPServerIP under ordinal,
		/// case-sensitive string equality. It returns null when MPServerIP is null or empty or
		/// nothing matches. Hosts are not normalized, so a host name and its IP address, or the
		/// same name in different case, do not match.
		/// </summary>
		public MPServer GetCurrentMPServer()
		{
			if (!string.IsNullOrEmpty(this.MPServerIP))
			{
				foreach (MPServer current in this.MPServers)
				{
					if (current.Host.Equals(this.MPServerIP))
					{
						return current;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Starts empty. When several entries share a Host, only the first is ever returned by
		/// GetCurrentMPServer.
		/// </summary>
		public System.Collections.Generic.List<MPServer> MPServers
		{
			get
			{
				return this.m_MPServers;
			}
			set
			{
				this.m_MPServers = value;
			}
		}
		public string Conn_Catalog
		{
			get
			{
				return this.m_conn_Catalog;
			}
			set
			{
				this.m_conn_Catalog = value;
			}
		}
		public string Conn_Host
		{
			get
			{
				return this.m_conn_Host;
			}
			set
			{
				this.m_conn_Host = value;
			}
		}
		public string Conn_User
		{
			get
			{
				return this.m_conn_User;
			}
			set
			{
				this.m_conn_User = value;
			}
		}
		/// <summary>
		/// Skipped by XmlSerializer. It decodes Conn_PasswordSafe, which is serialized under the
		/// name Conn_Password.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string Conn_Password
		{
			get
			{
				return torsatra.Common.Util.EncryptUtil.SafeDecode(this.Conn_PasswordSafe);
			}
			set
			{
				this.Conn_PasswordSafe = torsatra.Common.Util.EncryptUtil.SafeEncode(value);
			}
		}
		[System.Xml.Serialization.XmlElement("Conn_Password")]
		public string Conn_PasswordSafe
		{
			get
			{
				return this.m_conn_Password;
			}
			set
			{
				this.m_conn_Password = value;
			}
		}
		public bool Conn_IsWindowsAuth
		{
			get
			{
				return this.m_conn_IsWindowsAuth;
			}
			set
			{
				this.m_conn_IsWindowsAuth = value;
			}
		}
		public bool Conn_IsUseCurrentUser
		{
			get
			{
				return this.m_conn_IsUseCurrentUser;
			}
			set
			{
				this.m_conn_IsUseCurrentUser = value;
			}
		}
		public string Conn_ConnectAsUser
		{
			get
			{
				return this.m_conn_ConnectAsUser;
			}
			set
			{
				this.m_conn_ConnectAsUser = value;
			}
		}
		/// <summary>
		/// Uses the same plain and Safe pairing for the impersonation account's password, which is
		/// serialized as Conn_ConnectAsUserPassword.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string Conn_ConnectAsUserPassword
		{
			get
			{
				return torsatra.Common.Util.EncryptUtil.SafeDecode(this.Conn_ConnectAsUserPasswordSafe);
			}
			set
			{
				this.Conn_ConnectAsUserPasswordSafe = torsatra.Common.Util.EncryptUtil.SafeEncode(value);
			}
		}
		[System.Xml.Serialization.XmlElement("Conn_ConnectAsUserPassword")]
		public string Conn_ConnectAsUserPasswordSafe
		{
			get
			{
				return this.m_conn_ConnectAsUserPassword;
			}
			set
			{
				this.m_conn_ConnectAsUserPassword = value;
			}
		}
		/// <summary>
		/// Builds a SQL Server Connection from the Conn_ settings of the given server, or returns
		/// null when Conn_Host is null or empty, so callers must handle null. The settings keys are
		/// SqlClient connection-string keywords. There are three cases. Windows auth with an
		/// explicit account impersonates that account and adds Integrated Security. Windows auth
		/// with the current user only adds Integrated Security. SQL auth adds User ID and the
		/// decoded Password, and Conn_IsUseCurrentUser is then ignored.
		/// </summary>
		public static Connection CreateConnection(SCCMServer sccmserver)
		{
			if (string.IsNullOrEmpty(sccmserver.Conn_Host))
			{
				return null;
			}
			Connection connection = new Connection();
			connection.Type = ConnectionType.MsSqlServer;
			connection.Settings.Add("Data Source", sccmserver.Conn_Host);
			connection.Settings.Add("Initial Catalog", sccmserver.Conn_Catalog);
			// Impersonation is set up only for Windows auth with an explicit account.
			// ConnectAsPassword receives the decoded value through Conn_ConnectAsUserPassword.
			if (sccmserver.Conn_IsWindowsAuth && !sccmserver.Conn_IsUseCurrentUser)
			{
				connection.Impersonate = true;
				connection.ConnectAsUser = sccmserver.Conn_ConnectAsUser;
				connection.ConnectAsPassword = sccmserver.Conn_ConnectAsUserPassword;
			}
			// Integrated Security and the User ID/Password pair are exclusive here, so a
			// Windows-auth profile never sends Conn_User even when it is filled in.
			if (sccmserver.Conn_IsWindowsAuth)
			{
				connection.Settings.Add("Integrated Security", "true");
			}
			else
			{
				connection.Settings.Add("User ID", sccmserver.Conn_User);
				// Conn_Password decodes the stored form, so the connection settings hold the
				// decoded text.
				connection.Settings.Add("Password", sccmserver.Conn_Password);
			}
			return connection;
		}
		public SCCMServer(int maxProxyClient)
		{
		}
	}
}
