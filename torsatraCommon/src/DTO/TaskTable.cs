/*
 * Shared base for table configurations. TableType feeds TaskLoaderConfigTable.TableName and
 * TaskExtractorConfigTable.GetOutputFileName, MaxLine starts at -1 until set, and DYNAMIC_SUBTYPE
 * is a plain string property.
 */
using System;

namespace torsatra.Common.DTO
{
    [Serializable]
    public class TaskTable
    {
        private string m_TableType;

        public string TableType
        {
            get { return m_TableType; }
            set { m_TableType = value; }
        }

        private int _maxLine = -1;
        public int MaxLine
        {
            get { return _maxLine; }
            set { _maxLine = value; }
        }

        private string M_DYNAMIC_SUBTYPE;
        public string DYNAMIC_SUBTYPE
        {
            get { return M_DYNAMIC_SUBTYPE; }
            set { M_DYNAMIC_SUBTYPE = value; }
        }
    }
}
