/*
 * Groups the validation fields of one table type and answers per-field lookups by name, ignoring
 * case and taking the first match.
 */
using torsatra.Common.Model;
using System.Collections.Generic;

namespace torsatra.Common.DTO
{
    [System.Serializable]
    public class ValidationTable
    {

        private string m_tabtype = "";

        public string TableType
        {
            get { return m_tabtype; }
            set { m_tabtype = value; }
        }


        private List<ValidationField> m_fields = new List<ValidationField>();

        public List<ValidationField> Fields
        {
            get { return m_fields; }
            set { m_fields = value; }
        }

        public List<string> FindFieldFuns(string fieldName)
        {
            foreach (ValidationField vField in m_fields)
            {
                if (string.Equals(vField.FieldName, fieldName, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the field's own list, not a copy, so a caller that adds to it
                    // changes this configuration. An unknown field gets a fresh empty list
                    // instead.
                    return vField.ValidationFuns;
                }
            }
            return new List<string>();
        }

        public List<string> FindFieldSQLs(string fieldName, ConnectionType databaseType)
        {
            foreach (ValidationField vField in m_fields)
            {
                if (string.Equals(vField.FieldName, fieldName, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Delegates to ValidationField, which filters the field's SQL entries by
                    // database type.
                    return vField.FindFieldSQLs(databaseType);
                }
            }
            return new List<string>();
        }
    }
}
