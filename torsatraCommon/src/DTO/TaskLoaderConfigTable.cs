/*
 * Describes a table definition: its field list, the naming parts that build TableName, a load
 * order string and three lists of script lines. TableName is derived rather than stored: it is
 * TableType from TaskTable plus Postfix, which comes from BaseName or BasePostFix. IndexOfField
 * and FindField search Fields but skip any field whose FileColumnName is empty or a ${...}
 * placeholder, such as the id columns marked by TaskLoaderConfigTableField.
 */
using System;
using System.ComponentModel;
using torsatra.Common.Util;

namespace torsatra.Common.DTO
{
    [Serializable]
    public class TaskLoaderConfigTable : TaskTable
    {
        private BindingList<TaskLoaderConfigTableField> m_Fields = new BindingList<TaskLoaderConfigTableField>();

        public TaskLoaderConfigTable()
        {
        }

        private string b_PostFix = "";

        private string b_Name = "";
        public string BaseName
        {
            get
            {
                return b_Name;
            }
            set
            {
                b_Name = value;
            }
        }

        public string TemplateName
        {
            get;
            set;
        }

        public string XMLContext
        {
            get;
            set;
        }

        public string BasePostFix
        {
            get
            {
                return b_PostFix;
            }
            set
            {
                b_PostFix = value;
            }
        }

        /// <summary>
        /// Example: TableType "T" with BaseName "A" gives "T_A". With BaseName empty and
        /// BasePostFix "_1" it gives "T_1", and with both empty it is just "T".
        /// </summary>
        public string TableName
        {
            get
            {
                return TableType + Postfix;
            }
        }

        private string m_tableLabel;
        public string TableLabel
        {
            get { return m_tableLabel; }
            set { m_tableLabel = value; }
        }

        private string m_loadOrder;
        public string LoadOrder
        {
            get { return m_loadOrder; }
            set { m_loadOrder = value; }
        }


        public string Postfix
        {
            get
            {
                // BaseName wins whenever it is non-empty and gets an underscore added. BasePostFix
                // is used exactly as given, so any separator must already be part of it.
                return !string.IsNullOrEmpty(BaseName) ? ("_" + BaseName) : BasePostFix;
            }
        }

        private string m_Postfix4GenID;

        public string Postfix4GenID
        {
            get { return m_Postfix4GenID; }
            set { m_Postfix4GenID = value; }
        }

        public BindingList<TaskLoaderConfigTableField> Fields
        {
            get { return m_Fields; }
            set { m_Fields = value; }
        }

        /// <summary>
        /// 根据列名查找属性所在列的索引，不存在返回 -1; 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public int IndexOfField(string fieldName)
        {
            // index counts every field, including skipped ones, so the result is the field's
            // position in Fields rather than among the matches. Matching is on FileColumnName
            // ignoring case, and the first match wins.
            int index = -1;
            foreach (TaskLoaderConfigTableField field in m_Fields)
            {
                ++index;
                if (!string.IsNullOrEmpty(field.FileColumnName))
                {
                    if (field.FileColumnName.StartsWith("${") && field.FileColumnName.EndsWith("}"))
                    {
                        continue;
                    }
                    if (string.Equals(fieldName, field.FileColumnName, StringComparison.OrdinalIgnoreCase))
                    {
                        return index;
                    }
                }
            }
            return -1;
        }

        /// <summary> 
        /// 根据列名查找对应的结构
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public TaskLoaderConfigTableField FindField(string fieldName)
        {
            foreach (TaskLoaderConfigTableField field in m_Fields)
            {
                if (!string.IsNullOrEmpty(field.FileColumnName))
                {
                    if (field.FileColumnName.StartsWith("${") && field.FileColumnName.EndsWith("}"))
                    {
                        continue;
                    }
                    // Unlike IndexOfField, this compares Name rather than FileColumnName. It still
                    // skips fields whose FileColumnName is empty or a placeholder, so such a field
                    // is never returned even when its Name matches.
                    if (string.Equals(fieldName, field.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return field;
                    }
                }
            }
            return null;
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

        public object Clone()
        {
            // Returns object, so callers must cast the copy back to TaskLoaderConfigTable.
            return CommonUtil.DeepClone(this);
        }

        private BindingList<string> m_finalScript = new BindingList<string>();
        public BindingList<string> FinalScript
        {
            get { return m_finalScript; }
            set { m_finalScript = value; }
        }
    }
}
