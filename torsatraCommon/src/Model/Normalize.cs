/*
 * Holds XML-serializable installation settings: the database type, four database connections
 * (administrator, main, publish and upgrade), install type and state, service settings and editor
 * mapping lists. Setting DatabaseType reconciles the administrator, main and publish connections
 * so their kind matches the chosen database. Every connection setter silently ignores an object of
 * the wrong kind, so DatabaseType must be set before connections are assigned. When no connection
 * is stored, the getters fall back to DBConnectionBase.CreateDBConnection for the current type.
 * The publish name, user and password getters fall back to derived defaults when the publish
 * connection yields none.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using torsatra.Common.Util;

namespace torsatra.Common.Model
{
    /// <summary>
    /// Normalize object mapping class
    /// </summary>
    [Serializable]
    [XmlRoot(IsNullable = true)]
    public class Normalize
    {
        /// <summary>
        /// Backing field for DatabaseType; the connection setters and the fallback connection
        /// getters read it directly.
        /// </summary>
        private NDBDatabasetype m_Datatype;

        /// <summary>
        /// The setter does more than store the value. It also replaces the stored administrator,
        /// main and publish connections when their kind does not match the new type. The upgrade
        /// connection is left untouched.
        /// </summary>
        public NDBDatabasetype DatabaseType
        {
            get
            {
                return this.m_Datatype;
            }
            set
            {
                this.m_Datatype = value;
                // A connection whose ConnectionType already matches is kept, so values entered
                // earlier survive setting the same type again. A null connection or one of the
                // wrong kind is replaced with a new, empty object.
                switch (m_Datatype)
                {
                    case NDBDatabasetype.EXISTING_ORACLE :
                        // Oracle branch: it replaces only connections that are null or not of kind
                        // Oracle. No pool defaults are applied here.
                        if (m_NDBDBA_DBConnection == null || m_NDBDBA_DBConnection.ConnectionType != ConnectionType.Oracle)
                        {
                            this.m_NDBDBA_DBConnection = new DBConnectionOracle();
                        }
                        if (m_NDB_DBConnection == null || m_NDB_DBConnection.ConnectionType != ConnectionType.Oracle)
                        {
                            this.m_NDB_DBConnection = new DBConnectionOracle();
                        }
                        if (m_PDB_DBConnection == null || m_PDB_DBConnection.ConnectionType != ConnectionType.Oracle)
                        {
                            this.m_PDB_DBConnection = new DBConnectionOracle();
                        }
                        break;

                    case NDBDatabasetype.EXISTING_MSSQL :
                        if (m_NDBDBA_DBConnection == null || m_NDBDBA_DBConnection.ConnectionType != ConnectionType.MsSqlServer)
                        {
                            // A new SQL Server connection for an existing server starts with
                            // WindowsAuthentication on. A kept SQL Server connection keeps its own
                            // setting.
                            this.m_NDBDBA_DBConnection = new DBConnectionSQLServer();
                            ((DBConnectionSQLServer)m_NDBDBA_DBConnection).WindowsAuthentication = true;
                        }
                        if (m_NDB_DBConnection == null || m_NDB_DBConnection.ConnectionType != ConnectionType.MsSqlServer)
                        {
                            this.m_NDB_DBConnection = new DBConnectionSQLServer();
                            ((DBConnectionSQLServer)m_NDB_DBConnection).WindowsAuthentication = true;
                        }
                        if (m_PDB_DBConnection == null || m_PDB_DBConnection.ConnectionType != ConnectionType.MsSqlServer)
                        {
                            this.m_PDB_DBConnection = new DBConnectionSQLServer();
                            ((DBConnectionSQLServer)m_PDB_DBConnection).WindowsAuthentication = true;
                        }

                        // These casts assume every connection of kind MsSqlServer is a
                        // DBConnectionSQLServer, which holds for the objects created above. Only a
                        // value equal to zero is replaced, so a pool size of 0 becomes 100 while
                        // 50 stays 50. Likewise a connection lifetime of 0 becomes 30.
                        if (((DBConnectionSQLServer)m_NDBDBA_DBConnection).MaxPoolSize == 0 && ((DBConnectionSQLServer)m_NDBDBA_DBConnection).MaxPoolSize != null) ((DBConnectionSQLServer)m_NDBDBA_DBConnection).MaxPoolSize = 100;
                        if (((DBConnectionSQLServer)m_NDBDBA_DBConnection).ConnectionLifetime == 0 && ((DBConnectionSQLServer)m_NDBDBA_DBConnection).ConnectionLifetime != null) ((DBConnectionSQLServer)m_NDBDBA_DBConnection).ConnectionLifetime = 30;

                        // The same zero-only defaults, 100 and 30, are applied to the main
                        // connection.
                        if (((DBConnectionSQLServer)m_NDB_DBConnection).MaxPoolSize == 0 && ((DBConnectionSQLServer)m_NDB_DBConnection).MaxPoolSize != null) ((DBConnectionSQLServer)m_NDB_DBConnection).MaxPoolSize = 100;
                        if (((DBConnectionSQLServer)m_NDB_DBConnection).ConnectionLifetime == 0 && ((DBConnectionSQLServer)m_NDB_DBConnection).ConnectionLifetime != null) ((DBConnectionSQLServer)m_NDB_DBConnection).ConnectionLifetime = 30;

                        // The same zero-only defaults are applied to the publish connection.
                        if (((DBConnectionSQLServer)m_PDB_DBConnection).MaxPoolSize == 0 && ((DBConnectionSQLServer)m_PDB_DBConnection).MaxPoolSize != null) ((DBConnectionSQLServer)m_PDB_DBConnection).MaxPoolSize = 100;
                        if (((DBConnectionSQLServer)m_PDB_DBConnection).ConnectionLifetime == 0 && ((DBConnectionSQLServer)m_PDB_DBConnection).ConnectionLifetime != null) ((DBConnectionSQLServer)m_PDB_DBConnection).ConnectionLifetime = 30;

                        break;

                    // SQLEXPRESS differs from EXISTING_MSSQL only in that new connections are not
                    // switched to WindowsAuthentication. The pool and lifetime defaults are
                    // identical.
                    case NDBDatabasetype.SQLEXPRESS :
                        if (m_NDBDBA_DBConnection == null || m_NDBDBA_DBConnection.ConnectionType != ConnectionType.MsSqlServer)
                        {
                            this.m_NDBDBA_DBConnection = new DBConnectionSQLServer();
                        }
                        if (m_NDB_DBConnection == null || m_NDB_DBConnection.ConnectionType != ConnectionType.MsSqlServer)
                        {
                            this.m_NDB_DBConnection = new DBConnectionSQLServer();
                        }
                        if (m_PDB_DBConnection == null || m_PDB_DBConnection.ConnectionType != ConnectionType.MsSqlServer)
                        {
                            this.m_PDB_DBConnection = new DBConnectionSQLServer();
                        }

                        if (((DBConnectionSQLServer)m_NDBDBA_DBConnection).MaxPoolSize == 0 && ((DBConnectionSQLServer)m_NDBDBA_DBConnection).MaxPoolSize != null) ((DBConnectionSQLServer)m_NDBDBA_DBConnection).MaxPoolSize = 100;
                        if (((DBConnectionSQLServer)m_NDBDBA_DBConnection).ConnectionLifetime == 0 && ((DBConnectionSQLServer)m_NDBDBA_DBConnection).ConnectionLifetime != null) ((DBConnectionSQLServer)m_NDBDBA_DBConnection).ConnectionLifetime = 30;

                        if (((DBConnectionSQLServer)m_NDB_DBConnection).MaxPoolSize == 0 && ((DBConnectionSQLServer)m_NDB_DBConnection).MaxPoolSize != null) ((DBConnectionSQLServer)m_NDB_DBConnection).MaxPoolSize = 100;
                        if (((DBConnectionSQLServer)m_NDB_DBConnection).ConnectionLifetime == 0 && ((DBConnectionSQLServer)m_NDB_DBConnection).ConnectionLifetime != null) ((DBConnectionSQLServer)m_NDB_DBConnection).ConnectionLifetime = 30;

                        if (((DBConnectionSQLServer)m_PDB_DBConnection).MaxPoolSize == 0 && ((DBConnectionSQLServer)m_PDB_DBConnection).MaxPoolSize != null) ((DBConnectionSQLServer)m_PDB_DBConnection).MaxPoolSize = 100;
                        if (((DBConnectionSQLServer)m_PDB_DBConnection).ConnectionLifetime == 0 && ((DBConnectionSQLServer)m_PDB_DBConnection).ConnectionLifetime != null) ((DBConnectionSQLServer)m_PDB_DBConnection).ConnectionLifetime = 30;
                        break;

                    default:
                        // Any other type replaces all three connections with plain
                        // DBConnectionBase objects, even when the same type is set again, so
                        // earlier settings are discarded. Under such a type every connection
                        // setter ignores its value, because their conditions accept only the three
                        // types above.
                        this.m_NDBDBA_DBConnection = new DBConnectionBase();
                        this.m_NDB_DBConnection = new DBConnectionBase();
                        this.m_PDB_DBConnection = new DBConnectionBase();
                        break;
                }
            }
        }

        /// <summary>
        /// Stored and returned by SQLExpressInstance; nothing else in this class reads it.
        /// </summary>
        private string m_SQLExpressInstance = "";

        private DBConnectionBase m_NDB_DBConnection;

        /// <summary>
        /// NDB數據庫對象.
        /// </summary>
        public DBConnectionBase NDB_DBConnection
        {
            get
            {
                // When no connection is stored, a fresh one from the factory is returned but not
                // kept. Each such read therefore calls CreateDBConnection again, and changes made
                // to the returned object are not retained here.
                if (this.m_NDB_DBConnection == null)
                {
                    return DBConnectionBase.CreateDBConnection(m_Datatype);

                }
                return this.m_NDB_DBConnection;
            }
            set
            {
                // Accepts an Oracle connection only under EXISTING_ORACLE, and a MsSqlServer
                // connection only under EXISTING_MSSQL or SQLEXPRESS. Anything else is dropped
                // without an error. A null value throws when DatabaseType is one of these three
                // types, because ConnectionType is then read.
                if ((DatabaseType == NDBDatabasetype.EXISTING_ORACLE && value.ConnectionType == ConnectionType.Oracle)
                    || ((DatabaseType == NDBDatabasetype.EXISTING_MSSQL || DatabaseType == NDBDatabasetype.SQLEXPRESS) && value.ConnectionType == ConnectionType.MsSqlServer))
                {
                    this.m_NDB_DBConnection = value;
                }
            }
        }

        private DBConnectionBase m_PDB_DBConnection;
        /// <summary>
        /// Publish 數據庫對象.
        /// </summary>
        public DBConnectionBase PDB_DBConnection
        {
            get
            {
                // Like NDB_DBConnection, a missing publish connection is created on each read and
                // not stored.
                if (this.m_PDB_DBConnection == null)
                {
                    return DBConnectionBase.CreateDBConnection(m_Datatype);

                }
                return this.m_PDB_DBConnection;
            }
            set
            {
                // The same type-matching rule as the NDB_DBConnection setter applies; a mismatched
                // value is silently ignored.
                if ((DatabaseType == NDBDatabasetype.EXISTING_ORACLE && value.ConnectionType == ConnectionType.Oracle)
                    || ((DatabaseType == NDBDatabasetype.EXISTING_MSSQL || DatabaseType == NDBDatabasetype.SQLEXPRESS) && value.ConnectionType == ConnectionType.MsSqlServer))
                {
                    this.m_PDB_DBConnection = value;
                }
            }
        }

        /// <summary>
        /// 升級用的 DBConnection
        /// </summary>
        private DBConnectionBase m_Upgrade_DBConnection;

        /// <summary>
        /// 升級用的 DBConnection
        /// NDB DB in upgrade installation
        /// </summary>
        public DBConnectionBase Upgrade_DBConnection
        {
            get
            {
                // Unlike the other three connection getters, this one stores the connection it
                // creates. Later reads then return the same object, which keeps any changes made
                // to it.
                if (this.m_Upgrade_DBConnection == null)
                {
                    this.m_Upgrade_DBConnection = DBConnectionBase.CreateDBConnection(m_Datatype);
                }

                return this.m_Upgrade_DBConnection;
            }
            set
            {
                // The same type-matching rule applies. Setting DatabaseType later does not recheck
                // or replace this connection.
                if ((DatabaseType == NDBDatabasetype.EXISTING_ORACLE && value.ConnectionType == ConnectionType.Oracle)
                    || ((DatabaseType == NDBDatabasetype.EXISTING_MSSQL || DatabaseType == NDBDatabasetype.SQLEXPRESS) && value.ConnectionType == ConnectionType.MsSqlServer))
                {
                    this.m_Upgrade_DBConnection = value;
                }
            }
        }


        /// <summary>
        /// 升級前的版本.
        /// </summary>
        public string OldNormalizeVersion
        {
            get;
            set;
        }

        /// <summary>
        /// 數據庫管理員連接.
        /// </summary>
        private DBConnectionBase m_NDBDBA_DBConnection;

        /// <summary>
        /// 數據庫管理員連接.
        /// </summary>
        public DBConnectionBase NDBDBA_DBConnection
        {
            get
            {
                // When no administrator connection is stored, a new one from the factory is
                // returned on each read and not kept.
                if (this.m_NDBDBA_DBConnection == null)
                {
                    return DBConnectionBase.CreateDBConnection(m_Datatype);
                }
                return this.m_NDBDBA_DBConnection;
            }
            set
            {
                // The same type-matching rule applies; mismatched values are silently ignored.
                if ((DatabaseType == NDBDatabasetype.EXISTING_ORACLE && value.ConnectionType == ConnectionType.Oracle )
                    || ((DatabaseType == NDBDatabasetype.EXISTING_MSSQL || DatabaseType == NDBDatabasetype.SQLEXPRESS) && value.ConnectionType == ConnectionType.MsSqlServer))
                {
                    this.m_NDBDBA_DBConnection = value;
                }
            }
        }
        /// <summary>
        ///  Get Set SQL Express Instance
        /// </summary>
        public string SQLExpressInstance
        {
            get
            {
                return this.m_SQLExpressInstance;
            }
            set
            {
                this.m_SQLExpressInstance = value;
            }
        }

        private InstallType m_installType;

        /// <summary>
        /// 安裝類型.
        /// </summary>
        public InstallType InstallType
        {
            get
            {
                return this.m_installType;
            }
            set
            {
                this.m_installType = value;
            }
        }

        /// <summary>
        /// Backing field for PKGPath; it starts as an empty string rather than null.
        /// </summary>
        private string m_catalogPath = "";

        public string PKGPath
        {
            get
            {
                return this.m_catalogPath;
            }
            set
            {
                this.m_catalogPath = value;
            }
        }
        /// <summary>
        /// DatabaseName
        /// </summary>
        public string Normalize_DB_Name
        {
            get
            {
                // Read from the main connection on each access. With no stored connection, the
                // value comes from a freshly created one.
                return DBConnectionBase.GetDatabaseName(this.NDB_DBConnection);
            }
        }
        /// <summary>
        /// DatabaseUser.
        /// </summary>
        public string Normalize_DB_User
        {
            get
            {
                return DBConnectionBase.GetDatabaseUser(this.NDB_DBConnection);
            }
        }
        /// <summary>
        /// Database user password.
        /// </summary>
        public string Normalize_DB_UserPWD
        {
            get
            {
                return DBConnectionBase.GetDatabaseUserPassword(this.NDB_DBConnection);
            }
        }

        /// <summary>
        /// DatabaseName
        /// </summary>
        public string Publish_DB_Name
        {
            get
            {
                // Default name built from the prefix and upper-cased, e.g. DatabaseNamePrefix
                // "abc" gives "ABC_PUBLISH". It is returned only when the publish connection
                // yields a null or empty name.
                string tempResult = string.Format("{0}_PUBLISH", DatabaseNamePrefix).ToUpper();
                var pub_db_name = DBConnectionBase.GetDatabaseName(this.PDB_DBConnection);
                if (string.IsNullOrEmpty(pub_db_name)) return tempResult;
                else return pub_db_name;
            }
        }
        /// <summary>
        /// DatabaseUser.
        /// </summary>
        public string Publish_DB_User
        {
            get
            {
                // The default user follows the same rule as the publish name, e.g. prefix "abc"
                // gives "ABC_PUBLISH". It is used only when the publish connection has no user.
                string tempResult = string.Format("{0}_PUBLISH", DatabaseNamePrefix).ToUpper();
                var pub_db_user = DBConnectionBase.GetDatabaseUser(this.PDB_DBConnection);
                if (string.IsNullOrEmpty(pub_db_user)) return tempResult;
                else return pub_db_user;
            }
        }
        /// <summary>
        /// Database user password.
        /// </summary>
        public string Publish_DB_UserPWD
        {
            get
            {
                // Unlike the name and user, the fallback password is the main database's password
                // rather than a derived string.
                string tempResult = this.Normalize_DB_UserPWD;
                var pub_db_upwd = DBConnectionBase.GetDatabaseUserPassword(this.PDB_DBConnection);
                if (string.IsNullOrEmpty(pub_db_upwd)) return tempResult;
                else return pub_db_upwd;
            }
        }


        /// <summary>
        /// Used by Publish_DB_Name and Publish_DB_User to build their defaults. With the empty
        /// default, both fall back to "_PUBLISH".
        /// </summary>
        public string DatabaseNamePrefix = "";

        public InstallType IIS_InstallType
        {
            get;
            set;
        }

        private Nullable<int> m_SchemaID = null;

        public Nullable<int> SchemaID
        {
            get
            {
                return this.m_SchemaID;
            }
            set
            {
                m_SchemaID = value;
            }
        }

        private NormalizeService m_service = null;

        /// <summary>
        /// Normalize Service object.
        /// </summary>
        public NormalizeService NormalizeService
        {
            get
            {
                // Created lazily and kept, so this getter never returns null. Assigning null only
                // makes the next read create a new, empty NormalizeService.
                if (m_service == null)
                {
                    m_service = new NormalizeService();
                }
                return m_service;
            }
            set
            {
                m_service = value;
            }
        }



        /// <summary>
        /// Not_Installed until assigned.
        /// </summary>
        private InstallState m_InstallState;

        /// <summary>
        /// 安装状态.
        /// </summary>
        public InstallState InstallState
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


        #region Normalize editor mapping

        /// <summary>
        /// Starts as an empty list so callers can add reports without a null check. It serializes
        /// as an Unmatch element holding one Report element per entry.
        /// </summary>
        private List<UnmatchReport> _unmatches = new List<UnmatchReport>();
        [XmlArray("Unmatch")]
        [XmlArrayItem("Report")]
        public List<UnmatchReport> Unmatch
        {
            get
            {
                return _unmatches;
            }
            set
            {
                _unmatches = value;
            }
        }

        /// <summary>
        /// Starts empty and serializes as a Delimiters element with one Delimiter text element per
        /// string.
        /// </summary>
        private List<string> _delimiterList = new List<string>();

        [XmlArray("Delimiters")]
        [XmlArrayItem("Delimiter")]
        public List<string> Delimiters
        {
            get
            {
                return _delimiterList;
            }
            set
            {
                _delimiterList = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Each report is written as a Report element whose Name and IncludeInstanceCount are XML
    /// attributes rather than child elements.
    /// </summary>
    [Serializable]
    public class UnmatchReport
    {
        [XmlAttribute]
        public string Name
        {
            get;
            set;
        }

        [XmlAttribute]
        public bool IncludeInstanceCount
        {
            get;
            set;
        }
    }

}
