/*
 * Describes a table whose rows are written to CSV files: its SQL or stored procedure text, a
 * column list reused from the loader's field type, hidden columns and three lists of script lines,
 * with TableType and MaxLine inherited from TaskTable. GetOutputFileName builds a CSV file name
 * from TableType, Name and a part index, and IsHiddenFiled checks a column against the
 * HiddenFields list.
 */
using System;
using System.Linq;
using System.ComponentModel;
namespace torsatra.Common.DTO
{
    [Serializable]
    public class TaskExtractorConfigTable : TaskTable
    {
        private string m_SQL;

        public string Name { get; set; }

        public string SQL
        {
            get { return m_SQL; }
            set { m_SQL = value; }
        }

        private string m_tableLabel;
        public string TableLabel
        {
            get { return m_tableLabel; }
            set { m_tableLabel = value; }
        }

        private BindingList<TaskLoaderConfigTableField> m_Fields = new BindingList<TaskLoaderConfigTableField>();
        public BindingList<TaskLoaderConfigTableField> Fields
        {
            get { return m_Fields; }
            set { m_Fields = value; }
        }

        private string _hiddenFields = "";
        public string HiddenFields
        {
            get { return _hiddenFields; }
            set { _hiddenFields = value; }
        }

        /// <summary>
        /// Index 0 means no numeric suffix. Example with TableType "APP": Name "X" gives
        /// "APP_X.csv" for 0 and "APP_X_2.csv" for 2. With Name empty or null the results are
        /// "APP.csv" and "APP2.csv", with no underscore before the index.
        /// </summary>
        public string GetOutputFileName(int index)
        {
            string type = TableType;
            string typeName = TableType+"_"+Name;

            string file = "";
            string name = "";
            if (index == 0)
            {
                file = type + ".csv";
                name = typeName + ".csv";
            }
            else
            {
                file = type + index + ".csv";
                name = typeName + "_" + index + ".csv";
            }

            if (!string.IsNullOrEmpty(Name))
            {
                return name;
            }
            else
            {
                return file;
            }
        }

        public bool IsHiddenFiled(string columnName)
        {
            // HiddenFields is a comma list whose items are compared whole and case-insensitively
            // with no trimming, so "A, B" hides "a" but not "B" because of the leading space. The
            // default empty list yields a single empty item, which matches no non-empty column
            // name.
            return HiddenFields.Split(',').Any(item => string.Equals(item, columnName, StringComparison.OrdinalIgnoreCase));
        }

        private string _spString;
        public string StoredProcedureString
        {
            get { return _spString; }
            set { _spString = value; }
        }
        private BindingList<string> m_script = new BindingList<string>();
        public BindingList<string> Script
        {
            get { return m_script; }
            set { m_script = value; }
        }
        private BindingList<string> m_endScript = new BindingList<string>();
        public BindingList<string> EndScript
        {
            get { return m_endScript; }
            set { m_endScript = value; }
        }
        private BindingList<string> m_finalScript = new BindingList<string>();
        public BindingList<string> FinalScript
        {
            get { return m_finalScript; }
            set { m_finalScript = value; }
        }
    }
}
