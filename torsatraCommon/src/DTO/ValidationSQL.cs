/*
 * Stores a SQL text together with its database type as a raw string. The setter accepts any text,
 * while the getter and GetDatabaseEnumType parse it ignoring case and throw unless it names Oracle
 * or MsSqlServer.
 */
using System;
using torsatra.Common.Model;

namespace torsatra.Common.DTO
{
    [Serializable]
    public class ValidationSQL
    {
        private string m_databaseType = "";

        public string DatabaseType
        {
            set
            {
                m_databaseType = value;
            }
            get
            {
                ConnectionType contype = ConnectionType.Null;
                if (Enum.TryParse(m_databaseType, true, out contype))
                {
                    if (contype != ConnectionType.Oracle && contype != ConnectionType.MsSqlServer)
                    { 
                        throw new Exception(string.Format("Not supported database type : {0}", m_databaseType));
                    }
                }
                else
                {
                    throw new Exception(string.Format("Not supported database type : {0}", m_databaseType));
                }
                // Returns the text as stored, not normalized: "oracle" passes the check and comes
                // back as "oracle".
                return m_databaseType;
            }
        }

        public ConnectionType GetDatabaseEnumType()
        {
            ConnectionType contype = ConnectionType.Null;
            // Example: "MsSqlServer" or "mssqlserver" returns ConnectionType.MsSqlServer. Any
            // other enum name, or text that fails to parse, throws.
            if (Enum.TryParse(m_databaseType, true, out contype))
            {
                if (contype != ConnectionType.Oracle && contype != ConnectionType.MsSqlServer)
                {
                    throw new Exception(string.Format("Not supported database type : {0}", m_databaseType));
                }
            }
            else
            {
                throw new Exception(string.Format("Not supported database type : {0}", m_databaseType));
            }
            return contype;
        }
        private string m_sql = "";
        public string SQL
        {
            set { m_sql = value; }
            get { return m_sql; }
        }
    }
}
