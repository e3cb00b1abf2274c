/*
 * Oracle connection settings kept in the base class's dictionary. The constructor sets
 * ConnectionType to Oracle, and IsSID chooses whether SID or Service_Name identifies the target,
 * which Equals and ToConnection both follow.
 */
using torsatra.Common.Configuration;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    [Serializable()]
    [XmlRoot(IsNullable = true)]
    public class DBConnectionOracle : DBConnectionBase
    {
        public DBConnectionOracle()
        {
            this.ConnectionType = ConnectionType.Oracle;
        }

        public bool IsDBA
        {
            get
            {
                return GetDictVal<bool>("IsDBA");
            }
            set
            {
                SetDictVal("IsDBA", value);
            }
        }

        /// <summary>
        /// The value is first read as bool?, so a missing entry can be told apart from a stored
        /// false; a missing one reads as true.
        /// </summary>
        public bool IsSID
        {
            get
            {
                if (!GetDictVal<bool?>("IsSID").HasValue)
                {
                    return true;
                }
                return GetDictVal<bool>("IsSID");
            }
            set
            {
                SetDictVal("IsSID", value);
            }
        }

        /// <summary>
        /// When the stored entry converts to no value, whether unset or set to null, the getter
        /// returns 1521.
        /// </summary>
        public uint? Port
        {
            get
            {
                if (!GetDictVal<uint?>("Port").HasValue)
                {
                    return 1521;
                }
                return GetDictVal<uint>("Port");
            }
            set
            {
                SetDictVal("Port", value);
            }
        }

        public string Service_Name
        {
            get
            {
                return GetDictVal<string>("Service_Name");
            }
            set
            {
                SetDictVal("Service_Name", value);
            }
        }

        public string SID
        {
            get
            {
                return GetDictVal<string>("SID");
            }
            set
            {
                SetDictVal("SID", value);
            }
        }

    }
}
