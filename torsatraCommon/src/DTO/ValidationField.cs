/*
 * Holds one field's validation function texts and its SQL checks, with each SQL check tagged with
 * a database type.
 */
using torsatra.Common.Model;
using System;
using System.Collections.Generic;

namespace torsatra.Common.DTO
{

    [Serializable]
    public class ValidationField
    {

        private string m_fieldName = "";
        public string FieldName
        {
            set { m_fieldName = value; }
            get { return m_fieldName; }
        }

        private List<string> m_vfuns = new List<string>();

        public List<string> ValidationFuns
        {
            get { return m_vfuns; }
            set { m_vfuns = value; }
        }

        private List<ValidationSQL> m_vsqls = new List<ValidationSQL>();
        public List<ValidationSQL> ValidationSQLs
        {
            get { return m_vsqls; }
            set { m_vsqls = value; }
        }

        public List<string> FindFieldSQLs(ConnectionType databaseType)
        {
            List<string> result = new List<string>();

            // Keeps matching entries in their stored order. Because GetDatabaseEnumType throws on
            // an unsupported type, one such entry anywhere in the list makes the whole call throw,
            // even when databaseType is supported.
            foreach (ValidationSQL vSql in m_vsqls)
            {
                if (vSql.GetDatabaseEnumType() == databaseType)
                {
                    result.Add(vSql.SQL);
                }
            }
            return result;
        } 
    }
}
