/*
 * Holds the address, login and database connection settings of a central site in a form the
 * XmlSerializer can store, and turns the connection part into a Connection object. Each password
 * exists twice: a plain property marked XmlIgnore that runs values through EncryptUtil.SafeEncode
 * and SafeDecode, and a Safe property that holds the encoded text and is serialised under the
 * plain name. CreateConnection reads only the Conn_ properties, building SQL Server settings and
 * choosing integrated or SQL login plus optional impersonation.
 */
using System;
using System.Xml.Serialization;
using torsatra.Common.Util;

namespace torsatra.Common.Model
{
    #region CentralSite
    [Serializable]
    public class CentralSite
	{
        private string m_IP = "";
        private string m_UserName = "";
        private string m_UserPWD = "";
        private string m_conn_Host="";
        private string m_conn_Catalog="";
        private string m_conn_User="";
        private string m_conn_Password="";
        private bool m_conn_IsWindowsAuth=true;
        /// <summary>
        /// Separate from m_conn_IsWindowsAuth, which starts as true; CreateConnection reads only
        /// the latter.
        /// </summary>
        private bool m_WindowsAuthentication;
        private bool m_conn_IsUseCurrentUser;
        private string m_conn_ConnectAsUser = "";
        private string m_conn_ConnectAsUserPassword = "";

        public string IPAddress
		{
			get { return m_IP; }
			set { m_IP = value; }
		}

        public string UserName
		{
			get { return m_UserName; }
			set { m_UserName = value; }
		}
        /// <summary>
        /// Every get decodes and every set encodes through UserPasswordSafe, so only the encoded
        /// form sits in the field and in serialised XML.
        /// </summary>
        [XmlIgnore]
        public string UserPassword
		{
			get { return EncryptUtil.SafeDecode(UserPasswordSafe); }
			set { UserPasswordSafe = EncryptUtil.SafeEncode(value); }
		}

        /// <summary>
        /// Serialised under the element name UserPassword, so stored files keep the plain
        /// property's name while holding the encoded text.
        /// </summary>
        [XmlElement("UserPassword")]
        public string UserPasswordSafe
        {
            get { return m_UserPWD; }
            set { m_UserPWD = value; }
        }

        public bool WindowsAuthentication
        {
            get { return m_WindowsAuthentication; }
            set { m_WindowsAuthentication = value; }
        }
        public string Conn_Catalog
        {
            get { return m_conn_Catalog; }
            set { m_conn_Catalog = value; }
        }
        public string Conn_Host
        {
            get { return m_conn_Host; }
            set { m_conn_Host = value; }
        }
        public string Conn_User
        {
            get { return m_conn_User; }
            set { m_conn_User = value; }
        }
        [XmlIgnore]
        public string Conn_Password
        {
            get { return EncryptUtil.SafeDecode(Conn_PasswordSafe); }
            set { Conn_PasswordSafe = torsatra.Common.Util.EncryptUtil.SafeEncode(value); }
        }

        [XmlElement("Conn_Password")]
        public string Conn_PasswordSafe
        {
            get { return m_conn_Password; }
            set { m_conn_Password = value; }
        }

        public bool Conn_IsWindowsAuth
        {
            get { return m_conn_IsWindowsAuth; }
            set { m_conn_IsWindowsAuth = value; }
        }
        public bool Conn_IsUseCurrentUser
        {
            get { return m_conn_IsUseCurrentUser; }
            set { m_conn_IsUseCurrentUser = value; }
        }
        public string Conn_ConnectAsUser
        {
            get { return m_conn_ConnectAsUser; }
            set { m_conn_ConnectAsUser = value; }
        }
        [XmlIgnore]
        public string Conn_ConnectAsUserPassword
        {
            get { return EncryptUtil.SafeDecode(Conn_ConnectAsUserPasswordSafe); }
            set { Conn_ConnectAsUserPasswordSafe = torsatra.Common.Util.EncryptUtil.SafeEncode(value); }
        }
        [XmlElement("Conn_ConnectAsUserPassword")]
        public string Conn_ConnectAsUserPasswordSafe
        {
            get { return m_conn_ConnectAsUserPassword; }
            set { m_conn_ConnectAsUserPassword = value; }
        }

        /// <summary>
        /// Returns null when Conn_Host is null or empty, so callers must check the result before
        /// use.
        /// </summary>
        public static Connection CreateConnection(CentralSite site)
        {
            if (string.IsNullOrEmpty(site.Conn_Host))
                return null;

            Connection conn = new Connection();
            conn.Type = torsatra.Common.Model.ConnectionType.MsSqlServer;
            conn.Settings.Add("Data Source", site.Conn_Host);
            conn.Settings.Add("Initial Catalog", site.Conn_Catalog);

            // Windows authentication without the current user means impersonating
            // Conn_ConnectAsUser; for example IsWindowsAuth true and IsUseCurrentUser false gives
            // Impersonate true plus Integrated Security true, with no User ID or Password
            // settings.
            if (site.Conn_IsWindowsAuth && (!site.Conn_IsUseCurrentUser))
            {
                conn.Impersonate = true;
                conn.ConnectAsUser = site.Conn_ConnectAsUser;
                conn.ConnectAsPassword = site.Conn_ConnectAsUserPassword;
            }

            if (site.Conn_IsWindowsAuth)
                conn.Settings.Add("Integrated Security", "true");
            else
            {
                // SQL login: Conn_Password is read through its getter, so the decoded password
                // goes into the settings.
                conn.Settings.Add("User ID", site.Conn_User);
                conn.Settings.Add("Password", site.Conn_Password);
            }

            return conn;
        }

    }
    #endregion
}
