/*
 * Describes one column: its database type text, nullability, default value, source file column,
 * key and column positions, and validation lists. Setting DataType derives the number and date
 * flags, and those flags decide how DefaultValue is parsed into DefaultObjVal, so DataType must be
 * set before DefaultValue. Setting FileColumnName marks the ${ID} and ${TASK_ID} placeholders.
 * ResetDataType rewrites DataType into the Oracle or SQL Server form of the same kind and keeps
 * the flags consistent because it assigns through the setter.
 */
using System;
using System.Collections.Generic;
using torsatra.Common.Util;
using System.Text.RegularExpressions;
using SOLDERALog;
using torsatra.Common.Model;

namespace torsatra.Common.DTO
{
    [Serializable]
    public class TaskLoaderConfigTableField
    {
        /// <summary>
        /// Compared with FileColumnName ignoring case. TaskLoaderConfigTable skips any ${...}
        /// column when it searches by name.
        /// </summary>
        public const string ENV_VAR_ID = "${ID}";
        public const string ENV_VAR_TASK_ID = "${TASK_ID}";


        private string m_Name;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        private string m_DataType;

        public string DataType
        {
            get { return m_DataType; }
            set
            {
                m_DataType = value;
                bool isNum = false;
                bool isDate = false;
                if (!string.IsNullOrEmpty(value))
                {
                    // Matching is on the trimmed upper-case text. NUMBER, DECIMAL and NUMERIC
                    // match by prefix, so "number(10,2)" is numeric. INT, INTEGER, FLOAT, REAL,
                    // DATE, DATETIME and TIMESTAMP must match exactly, so "TIMESTAMP(6)" is
                    // neither a number nor a date. Null or empty text clears both flags.
                    string upValue = value.Trim().ToUpper();
                    if (upValue.StartsWith("NUMBER") || upValue.StartsWith("DECIMAL")
                        || upValue == "INTEGER"
                        || upValue == "FLOAT"
                        || upValue == "REAL"
                        || upValue.StartsWith("NUMERIC")
                        || upValue == "INT")
                    {
                        isNum = true;
                    }

                    if (upValue == "DATE" || upValue == "DATETIME" || upValue == "TIMESTAMP")
                    {
                        isDate = true;
                    }
                }
                m_IsDataTypeNumber = isNum;
                m_IsDataTypeDate = isDate;
            }
        }

        public void ResetDataType(ConnectionType type)
        {
            string dateTypeName = string.Empty;
            string numTypeName = string.Empty;
            string varcharTypeName = string.Empty;

            switch (type)
            {
                case ConnectionType.Oracle:
                    dateTypeName = "DATE";
                    numTypeName = "NUMBER";
                    varcharTypeName = "NVARCHAR2({0})";
                    break;
                case ConnectionType.MsSqlServer:
                    dateTypeName = "DATETIME";
                    numTypeName = "NUMERIC";
                    varcharTypeName = "NVARCHAR({0})";
                    break;
                default:
                    throw new Exception(string.Format("Not supported database type : {0}", type.ToString()));
            }

            // Dates and numbers map to the bare type name, dropping any precision. Every other
            // type becomes the database's NVARCHAR form, with the length taken from the brackets
            // in the current DataType; for example, "VARCHAR2(50)" on Oracle becomes
            // "NVARCHAR2(50)".
            if (m_IsDataTypeDate)
            {
                DataType = dateTypeName;
            }
            else if (m_IsDataTypeNumber)
            {
                DataType = numTypeName;
            }
            else
            {
                int length = 1024;
                Regex r = new Regex(@"(?<=[(£¨])[^£¨£©()]*(?=[)£©])");
                Match m = r.Match(this.DataType);
                if (m.Success)
                {
                    // A failed TryParse sets length to 0, so "VARCHAR(abc)" logs a warning and
                    // falls back to 1024 below. Text with no brackets keeps 1024 and logs that the
                    // type is unknown.
                    Int32.TryParse(m.Value, out length);
                    if (length <= 0)
                    {
                        SOLDERALogger.DEFAULT.Warn(string.Format("Field[{0}] length is no more than 0. ", this.Name));
                    }
                }
                else
                {
                    SOLDERALogger.DEFAULT.Warn(string.Format("Field[{0}] data type is unknown data type[{1}].", this.Name, this.DataType));
                }
                if (length <= 0)
                {
                    length = 1024;
                }
                // Assigning through the setter recomputes the flags; an NVARCHAR name clears both,
                // which matches the branch taken.
                DataType = string.Format(varcharTypeName, length);
            }
        }

        private bool m_IsDataTypeNumber;
        private bool m_IsDataTypeDate;


        public bool IsDataTypeNumber
        {
            get
            {
                return m_IsDataTypeNumber;
            }
        }

        public bool IsDataTypeDate
        {
            get
            {
                return m_IsDataTypeDate;
            }
        }

        private bool m_Nullable;

        public bool Nullable
        {
            get { return m_Nullable; }
            set { m_Nullable = value; }
        }

        private string m_DefaultValue;

        public string DefaultValue
        {
            set
            {
                m_DefaultValue = value;
                if (string.IsNullOrEmpty(value))
                {
                    m_DefaultObjVal = null;
                }
                else
                {
                    // Numbers go through Decimal.Parse, which uses the current culture and throws
                    // on text such as "abc". For dates, only SYSDATE is accepted, ignoring case,
                    // and DateTime.Now is captured once, at assignment, not when the default is
                    // later used.
                    if (IsDataTypeNumber)
                    {
                        Decimal v = Decimal.Parse(value);
                        m_DefaultObjVal = v;
                    }
                    else if (IsDataTypeDate)
                    {
                        if (string.Equals(value, "SYSDATE", StringComparison.CurrentCultureIgnoreCase))
                        {
                            m_DefaultObjVal = DateTime.Now;
                        }
                        else
                        {
                            throw new NotSupportedException("Default date value '" + value + "' not supported");
                        }
                    }
                    else
                    {
                        // Any other type expects a quoted literal: the first and last characters
                        // are dropped and doubled single quotes are unescaped, e.g. 'it''s'
                        // becomes it's. The value needs at least two characters or Substring
                        // throws.
                        string s = value.Substring(1, value.Length - 2);
                        s = s.Replace("''", "'");
                        m_DefaultObjVal = s;
                    }
                }
            }
            get
            {
                return m_DefaultValue;
            }
        }

        private object m_DefaultObjVal;

        public object DefaultObjVal
        {
            get
            {
                return m_DefaultObjVal;
            }
        }

        private string m_Comment;

        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }


        private string m_FileColumnName;

        private bool m_IsIDColumn;

        private bool m_IsTaskIDColumn;
        private int m_keyPosition;
        private int m_ColPosition;

        public int Key_Position
        {
            get { return m_keyPosition; }
            set { m_keyPosition = value; }
        }

        public int Column_Position
        {
            get { return m_ColPosition; }
            set { m_ColPosition = value; }
        }

        private bool m_IsCustomColumn;
        public bool IsCustomColumn
        {
            get { return m_IsCustomColumn; }
            set { m_IsCustomColumn = value; }
        }

        public string FileColumnName
        {
            get { return m_FileColumnName; }
            set
            {
                m_FileColumnName = value;
                // Both flags are recomputed on every assignment, so changing the column name away
                // from a placeholder clears them.
                m_IsIDColumn = ENV_VAR_ID.Equals(value, StringComparison.CurrentCultureIgnoreCase);
                m_IsTaskIDColumn = ENV_VAR_TASK_ID.Equals(value, StringComparison.CurrentCultureIgnoreCase);
            }
        }
        public bool IsIDColumn
        {
            get
            {
                return m_IsIDColumn;
            }
        }

        public bool IsTaskIDColumn
        {
            get
            {
                return m_IsTaskIDColumn;
            }
        }

        private List<string> m_vfuns = new List<string>();
        public List<string> ValidationFuns
        {
            get { return m_vfuns; }
            set { m_vfuns = value; }
        }

        private List<string> m_vsqls = new List<string>();
        public List<string> ValidationSQLs
        {
            get { return m_vsqls; }
            set { m_vsqls = value; }
        }

        private string m_Expression;
        public string Expression
        {
            get { return m_Expression; }
            set { m_Expression = value; }
        }

        public object Clone()
        {
            // Returns object, so callers must cast the copy back to TaskLoaderConfigTableField.
            return CommonUtil.DeepClone(this);
        }
    }
}
