/*
 * Describes a service for XML serialization: logon name and password, port, names, description,
 * host and a Windows-authentication flag. The password is held only in encoded form. LogonPassword
 * encodes on set and decodes on get through EncryptUtil, while UserPasswordSafe exposes the
 * encoded string. The serializer writes that encoded string under the element name LogonPassword.
 */
using System;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    /// <summary>
    /// Service object.
    /// </summary>
    [Serializable]
    [XmlRoot(IsNullable = true)]
    public class Service
    {
        private string m_LogonName = "";
        /// <summary>
        /// Login ID.
        /// </summary>
        public string LogonName
        {
            get
            {
                return this.m_LogonName;
            }
            set
            {
                this.m_LogonName = value;
            }
        }

        /// <summary>
        /// Holds the encoded password text, never the plain password; it is written only through
        /// UserPasswordSafe or the LogonPassword setter.
        /// </summary>
        private string m_LogonPassword = "";
        /// <summary>
        /// login password.
        /// </summary>
        [XmlIgnoreAttribute]
        public string LogonPassword
        {
            get
            {
                // Decodes again on every read; no plain value is cached.
                return torsatra.Common.Util.EncryptUtil.SafeRSADecode(UserPasswordSafe);
            }
            set
            {
                // LogonPassword is marked XmlIgnore, so plain text is never serialized; only the
                // encoded result stored here reaches the XML.
                UserPasswordSafe = torsatra.Common.Util.EncryptUtil.SafeRSAEncode(value);
            }

        }
        /// for XML
        [XmlElement("LogonPassword")]
        public string UserPasswordSafe
        {
            get
            {
                return this.m_LogonPassword;
            }
            // Assigning here bypasses encoding, so the value must already be encoded, because the
            // LogonPassword getter decodes whatever is stored.
            set
            {
                this.m_LogonPassword = value;
            }
        }

        /// <summary>
        /// Nullable, so null means no port was set, which is distinct from port 0.
        /// </summary>
        private uint? m_Port;
        /// <summary>
        /// Service port.
        /// </summary>
        public uint? Port
        {
            get
            {
                return this.m_Port;
            }
            set
            {
                this.m_Port = value;
            }
        }

        private string m_ServiceName = "";

        /// <summary>
        /// service name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_ServiceName;
            }
            set
            {
                this.m_ServiceName = value;
            }
        }

        private string m_ServiceDisplayName = "";

        /// <summary>
        /// Service  display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this.m_ServiceDisplayName;
            }
            set
            {
                this.m_ServiceDisplayName = value;
            }
        }


        private string m_ServiceDescription = "";

        /// <summary>
        /// Service Description.
        /// </summary>
        public string Description
        {
            get
            {
                return this.m_ServiceDescription;
            }
            set
            {
                this.m_ServiceDescription = value;
            }
        }


        public string Host
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to false until assigned.
        /// </summary>
        private bool isWinAuth = false;
        public bool IsWinAuth
        {
            get
            {
                return this.isWinAuth;
            }
            set
            {
                this.isWinAuth = value;
            }
        }
    }
}
