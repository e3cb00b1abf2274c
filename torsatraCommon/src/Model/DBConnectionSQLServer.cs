/*
 * SQL Server connection settings stored in the base dictionary: catalog, pooling limits,
 * connection lifetime and the authentication choice. WindowsAuthentication selects integrated
 * login over User and Password. Within it, UseCurrentUser chooses between the current account and
 * the ConnectAsUser and ConnectAsPassword pair, with that password kept RSA-encoded like the base
 * Password.
 */
using torsatra.Common.Configuration;
using torsatra.Common.Util;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    [Serializable()]
    [XmlRoot(ElementName = "DBConnectionSQLServer", IsNullable = true)]
    public class DBConnectionSQLServer : DBConnectionBase
    {
        public DBConnectionSQLServer()
        {
            this.ConnectionType = ConnectionType.MsSqlServer;
        }

        /// <summary>
        /// Declared bool? but read through GetDictVal&lt;bool&gt;, so the getter never returns
        /// null; a stored null goes through the same conversion as a missing key.
        /// </summary>
        public bool? Pooling
        {
            get
            {
                return GetDictVal<bool>("Pooling");
            }
            set
            {
                SetDictVal("Pooling", value);
            }
        }
        /// <summary>
        /// Same pattern as Pooling: a nullable property read as a plain uint. MaxPoolSize and
        /// ConnectionLifetime follow it too.
        /// </summary>
        public uint? MinPoolSize
        {
            get
            {
                return GetDictVal<uint>("MinPoolSize");
            }
            set
            {
                SetDictVal("MinPoolSize", value);
            }
        }

        public uint? MaxPoolSize
        {
            get
            {
                return GetDictVal<uint>("MaxPoolSize");
            }
            set
            {
                SetDictVal("MaxPoolSize", value);
            }
        }

        public uint? ConnectionLifetime
        {
            get
            {
                return GetDictVal<uint>("ConnectionLifetime");
            }
            set
            {
                SetDictVal("ConnectionLifetime", value);
            }
        }

        public string Catalog
        {
            get
            {
                // Catalog is upper-cased and trimmed both on set and on get; a value never set
                // reads as null.
                return GetDictVal<string>("Catalog")?.ToUpper().Trim();
            }
            set
            {
                SetDictVal("Catalog", value.ToUpper().Trim());
            }
        }

        public bool WindowsAuthentication
        {
            get
            {
                return GetDictVal<bool>("WindowsAuthentication");
            }
            set
            {
                SetDictVal("WindowsAuthentication", value);
            }
        }

        public bool UseCurrentUser
        {
            get
            {
                return GetDictVal<bool>("UseCurrentUser");
            }
            set
            {
                SetDictVal("UseCurrentUser", value);
            }
        }

        public string ConnectAsUser
        {
            get
            {
                // Normalized like Catalog: upper-cased and trimmed on set and on get.
                return GetDictVal<string>("ConnectAsUser")?.ToUpper().Trim();
            }
            set
            {
                SetDictVal("ConnectAsUser", value.ToUpper().Trim());
            }
        }

        /// <summary>
        /// Plain-text view over ConnectAsPasswordSafe through SafeRSAEncode and SafeRSADecode. Only
        /// the encoded form is serialized, under the element name ConnectAsPassword.
        /// </summary>
        [XmlIgnore]
        public string ConnectAsPassword
        {
            get
            {
                return EncryptUtil.SafeRSADecode(ConnectAsPasswordSafe);
            }
            set
            {
                ConnectAsPasswordSafe = EncryptUtil.SafeRSAEncode(value);
            }
        }

        [XmlElement("ConnectAsPassword")]
        public string ConnectAsPasswordSafe
        {
            get
            {
                return GetDictVal<string>("ConnectAsPassword");
            }
            set
            {
                SetDictVal("ConnectAsPassword", value);
            }
        }

    }
}
