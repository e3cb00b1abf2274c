/*
 * Serialisable database connection settings with host, catalog, SQL or Windows credentials and
 * optional pooling limits; the password is stored only as the EncryptUtil.SafeRSAEncode result.
 */
using System;
using System.Xml.Serialization;
using torsatra.Common.Util;

namespace torsatra.Common.Model
{
    [Serializable]
    public class DBConnection
    {
        private string m_conn_Host;
        private string m_conn_Catalog;
        private string m_conn_User;
        private string m_conn_Password;
        private bool m_conn_IsWindowsAuth;
        private bool m_conn_UseCurrentUser;
        /// <summary>
        /// Nullable, so each pooling value can be left without a value instead of defaulting to
        /// zero or false.
        /// </summary>
        private Boolean? m_Pooling;
        private UInt32? m_MinPoolSize;
        private UInt32? m_MaxPoolSize;
        private UInt32? m_ConnectionLifetime;

        public Boolean? Pooling
        {
            get { return m_Pooling; }
            set { m_Pooling = value; }
        }
        public UInt32? MinPoolSize
        {
            get { return m_MinPoolSize; }
            set { m_MinPoolSize = value; }
        }
        public UInt32? MaxPoolSize
        {
            get { return m_MaxPoolSize; }
            set { m_MaxPoolSize = value; }
        }
        public UInt32? ConnectionLifetime
        {
            get { return m_ConnectionLifetime; }
            set { m_ConnectionLifetime = value; }
        }

        /// <summary>
        /// Upper-cased and trimmed on both set and get, e.g. " sales " is stored and returned as
        /// "SALES".
        /// </summary>
        public string Catalog
        {
            get { return m_conn_Catalog.ToUpper().Trim(); }
            set { m_conn_Catalog = value.ToUpper().Trim(); }
        }
        public string Host
        {
            get { return m_conn_Host; }
            set { m_conn_Host = value; }
        }
        public string User
        {
            get { return m_conn_User; }
            set { m_conn_User = value; }
        }
        /// <summary>
        /// The getter decodes PasswordSafe with SafeRSADecode on every read; the setter stores only
        /// the encoded result, which XmlSerializer writes under the element name Password.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get { return EncryptUtil.SafeRSADecode(PasswordSafe); }
            set { PasswordSafe = EncryptUtil.SafeRSAEncode(value); }
        }

        [XmlElement("Password")]
        public string PasswordSafe
        {
            get { return m_conn_Password; }
            set { m_conn_Password = value; }
        }

        public bool IsWindowsAuth
        {
            get { return m_conn_IsWindowsAuth; }
            set { m_conn_IsWindowsAuth = value; }
        }

        public bool UseCurrentUser
        {
            get { return m_conn_UseCurrentUser; }
            set { m_conn_UseCurrentUser = value; }
        }
    }
}
