/*
 * Holds database connection settings for SQL Server, Oracle and MySQL in one key-value dictionary,
 * which the typed properties of the subclasses read and write, and converts them to and from the
 * configuration layer's Connection object. Name and ConnectionType live in private fields. Every
 * other property goes through GetDictVal and SetDictVal, and passwords sit RSA-encoded in the
 * dictionary. The dictionary is excluded from XML, so the serialized form is built from the public
 * properties, and the XmlInclude list lets the serializer pick the concrete subclass. CreateNew
 * and ToConnection map Connection settings keys onto properties and back, Equals compares per
 * provider, and Clone copies through reflection.
 */
using torsatra.Common.Configuration;
using torsatra.Common.Model;
using torsatra.Common.Util;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the three subclasses through a
    /// reference typed as DBConnectionBase.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(DBConnectionMySQL))]
    [XmlInclude(typeof(DBConnectionSQLServer))]
    [XmlInclude(typeof(DBConnectionOracle))]
    public class DBConnectionBase : ICloneable
    {
        /// <summary>
        /// Backing store for every setting except Name and ConnectionType, keyed by strings such as
        /// "Host" or "Password". Because it is XmlIgnore, values reach XML only through the
        /// properties that read it. Because it is public, Clone's field pass sees it.
        /// </summary>
        [XmlIgnore]
        public SerializableDictionary<string, object> valueDict = new SerializableDictionary<string, object>();

        private string m_name;

        private ConnectionType m_connType;

        /// <summary>
        /// Builds a copy in two reflection passes: first the public fields, then the public
        /// settable properties. The copy is created from GetType(), so a DBConnectionOracle clones
        /// to a DBConnectionOracle, and the field arrays of source and copy come from the same
        /// type, which lets the field loop pair them by position.
        /// </summary>
        public object Clone()
        {
            object obj = Activator.CreateInstance(GetType());
            FieldInfo[] fieldCopies = obj.GetType().GetFields();
            int index = 0;

            // Among the types shown, valueDict is the only public field, so m_name and m_connType
            // are not touched here; they come across through the Name and ConnectionType
            // properties in the second pass.
            foreach (FieldInfo field in GetType().GetFields())
            {
                // A field whose type implements ICloneable gets its own Clone result. A dictionary
                // that isn't cloneable gets a fresh instance of the same runtime type holding the
                // same keys and value references. Anything else is assigned as is.
                Type cloneType = field.FieldType.GetInterface("ICloneable", true);

                if (cloneType != null)
                {
                    ICloneable clone = (ICloneable)field.GetValue(this);

                    fieldCopies[index].SetValue(obj, clone.Clone());
                }
                else if (field.GetValue(this) is System.Collections.IDictionary)
                {
                    System.Collections.IDictionary sourceDict = (System.Collections.IDictionary)field.GetValue(this);
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // dictionary's runtime type.
                    System.Collections.IDictionary copyDict = (System.Collections.IDictionary)Activator.CreateInstance(sourceDict.GetType());

                    foreach (System.Collections.DictionaryEntry entry in sourceDict)
                    {
                        copyDict[entry.Key] = entry.Value;
                    }

                    fieldCopies[index].SetValue(obj, copyDict);
                }
                else
                {
                    fieldCopies[index].SetValue(obj, field.GetValue(this));
                }

                //Copy the array values (if any).
                Type arrayType = field.FieldType.GetInterface("IEnumerable", true);

                if (arrayType != null)
                {
                    System.Collections.IEnumerable arrayValues = (System.Collections.IEnumerable)field.GetValue(this);
                    Type newArrayType = fieldCopies[index].FieldType.GetInterface("IList", true);
                    Type dictionaryType = fieldCopies[index].FieldType.GetInterface("IDictionary", true);

                    int j = 0;

                    // An IList field is updated by position, with j counting alongside the
                    // enumeration; a dictionary field is updated by key instead.
                    if (newArrayType != null)
                    {
                        System.Collections.IList newArrayValues = (System.Collections.IList)fieldCopies[index].GetValue(obj);

                        foreach (object arrayValue in arrayValues)
                        {
                            cloneType = arrayValue.GetType().GetInterface("ICloneable", true);

                            if (cloneType != null)
                            {
                                ICloneable clone = (ICloneable)arrayValue;

                                newArrayValues[j] = clone.Clone();
                            }

                            j++;
                        }
                    }
                    else if (dictionaryType != null)
                    {
                        System.Collections.IDictionary newDictionaryValues = (System.Collections.IDictionary)fieldCopies[index].GetValue(obj);
                        j = 0;

                        foreach (System.Collections.DictionaryEntry entry in arrayValues)
                        {
                            cloneType = entry.Value.GetType().GetInterface("ICloneable", true);

                            if (cloneType != null)
                            {
                                ICloneable clone = (ICloneable)entry.Value;

                                newDictionaryValues[entry.Key] = clone.Clone();
                            }

                            j++;
                        }
                    }
                }

                index++;
            }

            //Copy the properties.
            PropertyInfo[] propertyCopies = obj.GetType().GetProperties();
            index = 0;

            // Every settable property on these types writes through SetDictVal or a private field,
            // so this pass rewrites the copy's dictionary with values read from the source
            // getters. Getters that transform values therefore shape what lands in the copy, such
            // as User's upper-casing or Password's decode followed by the setter's re-encode.
            // Password and PasswordSafe both write the "Password" entry, so whichever is set last
            // decides the stored string.
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                //Only copy properties with get and set methods.
                MethodInfo setMethod = property.GetSetMethod(false);

                if (setMethod != null)
                {
                    // A string property passes this test, and string.Clone returns the same
                    // instance, so strings are shared rather than duplicated.
                    Type cloneType = property.PropertyType.GetInterface("ICloneable", true);

                    if (cloneType != null)
                    {
                        ICloneable clone = (ICloneable)property.GetValue(this, null);

                        propertyCopies[index].SetValue(obj, clone.Clone(), null);
                    }
                    else
                    {
                        propertyCopies[index].SetValue(obj, property.GetValue(this, null), null);
                    }

                    //Copy the array values (if any).
                    Type arrayType = property.PropertyType.GetInterface("IEnumerable", true);

                    // Strings also implement IEnumerable but neither IList nor IDictionary, so for
                    // the string properties shown this block does nothing.
                    if (arrayType != null)
                    {
                        System.Collections.IEnumerable arrayValues = (System.Collections.IEnumerable)property.GetValue(this, null);
                        Type newArrayType = propertyCopies[index].PropertyType.GetInterface("IList", true);
                        Type dictionaryType = propertyCopies[index].PropertyType.GetInterface("IDictionary", true);

                        int j = 0;

                        if (newArrayType != null)
                        {
                            System.Collections.IList newArrayValues = (System.Collections.IList)propertyCopies[index].GetValue(obj, null);

                            foreach (object arrayValue in arrayValues)
                            {
                                cloneType = arrayValue.GetType().GetInterface("ICloneable", true);

                                if (cloneType != null)
                                {
                                    ICloneable clone = (ICloneable)arrayValue;

                                    newArrayValues[j] = clone.Clone();
                                }

                                j++;
                            }
                        }
                        else if (dictionaryType != null)
                        {
                            System.Collections.IDictionary newDictionaryValues
                                = (System.Collections.IDictionary)propertyCopies[index].GetValue(obj, null);
                            j = 0;

                            foreach (System.Collections.DictionaryEntry entry in arrayValues)
                            {
                                cloneType = entry.Value.GetType().GetInterface("ICloneable", true);

                                if (cloneType != null)
                                {
                                    ICloneable clone = (ICloneable)entry.Value;

                                    newDictionaryValues[entry.Key] = clone.Clone();
                                }

                                j++;
                            }
                        }
                    }

                    index++;
                }
            }

            return obj;
        }

        /// <summary>
        /// Two connections match only when User, ConnectionType, Host, Name and Password agree and
        /// their provider-specific settings agree too. Password is compared as its getter returns
        /// it, that is after SafeRSADecode, so the encoded strings themselves are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Any argument that isn't a DBConnectionBase, including null, yields false.
            DBConnectionBase objdb = obj as DBConnectionBase;
            if (objdb == null)
            {
                return false;
            }

            if (objdb.User == this.User && objdb.ConnectionType == this.ConnectionType && objdb.Host == this.Host
                && objdb.Name == this.Name && objdb.Password == this.Password)
            {
                // The casts assume that a connection whose ConnectionType is Oracle is a
                // DBConnectionOracle, which the subclass constructors set up. Since both sides'
                // ConnectionType already agree, the cast applies to both.
                if (objdb.ConnectionType == ConnectionType.Oracle)
                {
                    // SID is compared only when IsSID is true and Service_Name only when it is
                    // false, so a leftover value in the unused one doesn't affect the result. For
                    // example, two connections with IsSID true and SID "A" are equal even if their
                    // Service_Name values differ.
                    return (((DBConnectionOracle)objdb).IsDBA == ((DBConnectionOracle)this).IsDBA &&
                        ((DBConnectionOracle)objdb).IsSID == ((DBConnectionOracle)this).IsSID
                        && (((DBConnectionOracle)this).IsSID ?
                        ((DBConnectionOracle)objdb).SID == ((DBConnectionOracle)this).SID : ((DBConnectionOracle)objdb).Service_Name == ((DBConnectionOracle)this).Service_Name) &&
                        ((DBConnectionOracle)objdb).Port == ((DBConnectionOracle)this).Port);
                }
                else if (objdb.ConnectionType == ConnectionType.MsSqlServer)
                {
                    // Host, User and Password were checked above; this adds each SQL Server
                    // setting, with ConnectAsPassword compared after decoding.
                    return ((DBConnectionSQLServer)objdb).Catalog == ((DBConnectionSQLServer)this).Catalog &&
                        ((DBConnectionSQLServer)objdb).ConnectAsPassword == ((DBConnectionSQLServer)this).ConnectAsPassword &&
                        ((DBConnectionSQLServer)objdb).ConnectAsUser == ((DBConnectionSQLServer)this).ConnectAsUser &&
                        ((DBConnectionSQLServer)objdb).ConnectionLifetime == ((DBConnectionSQLServer)this).ConnectionLifetime &&
                        ((DBConnectionSQLServer)objdb).Pooling == ((DBConnectionSQLServer)this).Pooling &&
                        ((DBConnectionSQLServer)objdb).UseCurrentUser == ((DBConnectionSQLServer)this).UseCurrentUser &&
                        ((DBConnectionSQLServer)objdb).WindowsAuthentication == ((DBConnectionSQLServer)this).WindowsAuthentication &&
                        ((DBConnectionSQLServer)objdb).MaxPoolSize == ((DBConnectionSQLServer)this).MaxPoolSize &&
                        ((DBConnectionSQLServer)objdb).MinPoolSize == ((DBConnectionSQLServer)this).MinPoolSize;
                }
                // Types other than Oracle and SQL Server, such as MySQL, reach this line and yield
                // false.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Name and ConnectionType are held in fields rather than valueDict, so GetDictVal never
        /// sees them.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_name;
            }
            set
            {
                this.m_name = value;
            }
        }
        public ConnectionType ConnectionType
        {
            get
            {
                return this.m_connType;
            }
            set
            {
                this.m_connType = value;
            }
        }

        public string Host
        {
            get
            {
                return GetDictVal<string>("Host");
            }
            set
            {
                SetDictVal("Host", value);
            }
        }
        /// <summary>
        /// User is stored upper-cased and trimmed, and the getter upper-cases again. For example,
        /// setting " scott " stores and returns "SCOTT".
        /// </summary>
        public string User
        {
            get
            {
                return GetDictVal<string>("User").ToUpper();
            }
            set
            {
                SetDictVal("User", value.ToUpper().Trim());
            }
        }

        /// <summary>
        /// Plain-text view over PasswordSafe: the setter encodes with EncryptUtil.SafeRSAEncode
        /// before storing, and the getter decodes. Being XmlIgnore, only the encoded form is
        /// serialized.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get
            {
                return EncryptUtil.SafeRSADecode(PasswordSafe);
            }
            set
            {
                PasswordSafe = EncryptUtil.SafeRSAEncode(value);
            }
        }

        /// <summary>
        /// Serialized under the element name Password, so the XML holds the encoded string while
        /// the plain-text property is skipped.
        /// </summary>
        [XmlElement("Password")]
        public string PasswordSafe
        {
            get
            {
                return GetDictVal<string>("Password");
            }
            set
            {
                SetDictVal("Password", value);
            }
        }

        /// <summary>
        /// Looks the key up and converts the stored object to T through GetObjTranNull. A missing
        /// key feeds null into the same conversion, so an unset key yields whatever that conversion
        /// gives for null. Oracle's IsSID and Port call this with a nullable T to tell unset from
        /// set.
        /// </summary>
        public T GetDictVal<T>(string key)
        {
            if (this.valueDict.ContainsKey(key))
            {
                return valueDict[key].GetObjTranNull<T>();
            }
            return ((Object)null).GetObjTranNull<T>();
        }
        /// <summary>
        /// Adds or overwrites the entry. Storing null keeps the key with a null value, which
        /// GetDictVal converts exactly as it would a missing key.
        /// </summary>
        public void SetDictVal(string key, object val)
        {
            this.valueDict[key] = val;
        }

        /// <summary>
        /// Builds the matching subclass from a Connection's Type and Settings. SQL Server and
        /// Oracle are filled in, and any other type yields null.
        /// </summary>
        public static DBConnectionBase CreateNew(Connection conn)
        {
            DBConnectionBase dbConn = null;
            if (conn.Type == ConnectionType.MsSqlServer)
            {
                DBConnectionSQLServer dbConnSQLServer = new DBConnectionSQLServer();
                dbConnSQLServer.ConnectionType = conn.Type;
                dbConnSQLServer.Catalog = conn.Settings["Initial Catalog"];
                dbConnSQLServer.Host = conn.Settings["Data Source"];
                // Only the key's presence is checked, so an "Integrated Security" entry of any
                // value turns on Windows authentication and skips USER ID and PASSWORD.
                if (conn.Settings.ContainsKey("Integrated Security"))
                {
                    dbConnSQLServer.WindowsAuthentication = true;
                }
                else
                {
                    dbConnSQLServer.User = conn.Settings["USER ID"];
                    dbConnSQLServer.Password = conn.Settings["PASSWORD"];
                }
                // Under Windows authentication, Impersonate chooses between the supplied account
                // (UseCurrentUser false plus ConnectAsUser and ConnectAsPassword) and
                // UseCurrentUser true.
                if (dbConnSQLServer.WindowsAuthentication)
                {
                    if (conn.Impersonate)
                    {
                        dbConnSQLServer.UseCurrentUser = false;
                        dbConnSQLServer.ConnectAsUser = conn.ConnectAsUser;
                        dbConnSQLServer.ConnectAsPassword = conn.ConnectAsPassword;
                    }
                    else
                    {
                        dbConnSQLServer.UseCurrentUser = true;
                    }
                }

                dbConn = dbConnSQLServer;
            }
            else if (conn.Type == ConnectionType.Oracle)
            {
                DBConnectionOracle dbConnOracle = new DBConnectionOracle();

                dbConnOracle.ConnectionType = conn.Type;
                dbConnOracle.Host = conn.Settings["HOST"];
                // uint.Parse throws for text that isn't a non-negative integer in range, such as
                // an empty or negative port.
                dbConnOracle.Port = uint.Parse(conn.Settings["PORT"]);
                // A SID entry takes precedence. Without one, Service_Name comes from SERVICE_NAME
                // and IsSID is stored as false.
                if (conn.Settings.ContainsKey("SID"))
                {
                    dbConnOracle.SID = conn.Settings["SID"];
                    dbConnOracle.IsSID = true;
                }
                else
                {
                    dbConnOracle.IsSID = false;
                    dbConnOracle.Service_Name = conn.Settings["SERVICE_NAME"];
                }
                dbConnOracle.User = conn.Settings["USER ID"];
                dbConnOracle.Password = conn.Settings["PASSWORD"];
                // IsDBA is false on every connection built here, so ToConnection won't add DBA
                // Privilege for it.
                dbConnOracle.IsDBA = false;
                dbConn = dbConnOracle;
            }

            return dbConn;
        }

        /// <summary>
        /// Every type other than Oracle goes to the SQL Server branch; any type other than SQL
        /// Server or Oracle (MySQL) returns null, as in CreateNew.
        /// </summary>
        public static Connection ToConnection(DBConnectionBase dbConn)
        {
            if (dbConn.ConnectionType == ConnectionType.Oracle)
            {
                DBConnectionOracle odb = dbConn as DBConnectionOracle;
                Connection conn = new Connection();
                // Every Connection built by this method carries the name "Test".
                conn.Name = "Test";
                conn.Type = ConnectionType.Oracle;
                conn.Impersonate = false;
                conn.Settings["HOST"] = odb.Host;
                conn.Settings["PORT"] = odb.Port.ToString();
                conn.Settings["User Id"] = odb.User;
                conn.Settings["Password"] = odb.Password;
                // Only one of SID and SERVICE_NAME is written, chosen by IsSID; since an unset
                // IsSID reads as true, a fresh Oracle connection writes SID.
                string sidKey = string.Empty, sidVal = string.Empty;
                if (odb.IsSID)
                {
                    sidKey = "SID";
                    sidVal = odb.SID;
                }
                else
                {
                    sidKey = "SERVICE_NAME";
                    sidVal = odb.Service_Name;
                }
                conn.Settings[sidKey] = sidVal;
                // SYSDBA is requested only for a DBA-flagged connection whose user is sys. User
                // comes back upper-cased, so ToLower makes the test match: a stored "SYS" becomes
                // "sys".
                if (odb.IsDBA && odb.User.Trim().ToLower() == "sys")
                {
                    conn.Settings["DBA Privilege"] = "SYSDBA";
                }
                return conn;
            }
            else
            {
                DBConnectionSQLServer sqldb = dbConn as DBConnectionSQLServer;
                if (sqldb == null)
                {
                    return null;
                }
                Connection conn = new Connection();
                conn.Name = "Test";
                conn.Type = ConnectionType.MsSqlServer;
                // Impersonation is set only for Windows authentication with a named account;
                // otherwise Impersonate and the ConnectAs values keep the Connection's defaults.
                if (sqldb.WindowsAuthentication && !sqldb.UseCurrentUser)
                {
                    conn.Impersonate = true;
                    conn.ConnectAsUser = sqldb.ConnectAsUser;
                    conn.ConnectAsPassword = sqldb.ConnectAsPassword;
                }
                conn.Settings["Data Source"] = sqldb.Host;
                conn.Settings["Initial Catalog"] = sqldb.Catalog;
                // Windows authentication writes Integrated Security and leaves out the login;
                // otherwise User Id and the decoded Password are written.
                if (sqldb.WindowsAuthentication)
                {
                    conn.Settings["Integrated Security"] = "True";
                }
                else
                {
                    conn.Settings["User Id"] = sqldb.User;
                    conn.Settings["Password"] = sqldb.Password;
                }
                return conn;
            }

        }

        /// <summary>
        /// Matches exact runtime types, so a subclass of either provider class falls through to the
        /// empty string, as do MySQL and plain base instances. For Oracle, the user name is
        /// returned as the database name.
        /// </summary>
        public static string GetDatabaseName(DBConnectionBase db)
        {
            if (db.GetType().Equals(typeof(DBConnectionSQLServer)))
            {
                DBConnectionSQLServer odb = (DBConnectionSQLServer)db;
                return odb.Catalog;
            }
            else if (db.GetType().Equals(typeof(DBConnectionOracle)))
            {
                DBConnectionOracle odb = (DBConnectionOracle)db;
                return odb.User;
            }
            return "";
        }

        /// <summary>
        /// Returns the login the connection authenticates with. That is User for a SQL login,
        /// ConnectAsUser when Windows authentication uses a named account, "" when it uses the
        /// current user, and User for Oracle.
        /// </summary>
        public static string GetDatabaseUser(DBConnectionBase db)
        {
            if (db.GetType().Equals(typeof(DBConnectionSQLServer)))
            {
                DBConnectionSQLServer odb = (DBConnectionSQLServer)db;
                if (odb.WindowsAuthentication)
                {
                    if (odb.UseCurrentUser)
                    {
                        return "";
                    }
                    else
                    {
                        return odb.ConnectAsUser;
                    }
                }
                else
                {
                    return odb.User;
                }
            }
            else if (db.GetType().Equals(typeof(DBConnectionOracle)))
            {
                DBConnectionOracle odb = (DBConnectionOracle)db;
                return odb.User;
            }
            return "";
        }

        /// <summary>
        /// Mirrors GetDatabaseUser, returning the decoded password that goes with that login, and
        /// "" where no explicit login applies.
        /// </summary>
        public static string GetDatabaseUserPassword(DBConnectionBase db)
        {
            if (db.GetType().Equals(typeof(DBConnectionSQLServer)))
            {
                DBConnectionSQLServer odb = (DBConnectionSQLServer)db;
                if (odb.WindowsAuthentication)
                {
                    if (odb.UseCurrentUser)
                    {
                        return "";
                    }
                    else
                    {
                        return odb.ConnectAsPassword;
                    }
                }
                else
                {
                    return odb.Password;
                }
            }
            else if (db.GetType().Equals(typeof(DBConnectionOracle)))
            {
                DBConnectionOracle odb = (DBConnectionOracle)db;
                return odb.Password;
            }
            return "";
        }

        /// <summary>
        /// Creates an empty connection for the chosen database kind. EXISTING_MSSQL starts with
        /// Windows authentication on, SQLEXPRESS leaves it unset, and any other value yields a
        /// plain DBConnectionBase without provider-specific properties.
        /// </summary>
        public static DBConnectionBase CreateDBConnection(NDBDatabasetype datatype)
        {
            DBConnectionBase dbInfo = null;
            switch (datatype)
            {
                case NDBDatabasetype.EXISTING_ORACLE:
                    dbInfo = new DBConnectionOracle();
                    break;
                case NDBDatabasetype.EXISTING_MSSQL:
                    dbInfo = new DBConnectionSQLServer();
                    ((DBConnectionSQLServer)dbInfo).WindowsAuthentication = true;
                    break;
                case NDBDatabasetype.SQLEXPRESS:
                    dbInfo = new DBConnectionSQLServer();
                    break;
                default:
                    dbInfo = new DBConnectionBase();
                    break;
            }
            return dbInfo;
        }
    }
}
