using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// Request sent by a host that asks for sub-scripts. AllTables, IncludeTables and ExcludeTables
    /// are ints used as true/false flags.
    /// </summary>
    [Serializable]
    public class SubScriptInfo
    {
        /// <summary>
        /// 客戶端Bridge Job Score版本
        /// </summary>
        [JsonProperty(PropertyName = "Version")]
        public string Version { get; set; }
        /// <summary>
        /// 主機登記的License
        /// </summary>
        [JsonProperty(PropertyName = "License")]
        public string License { get; set; }
        /// <summary>
        /// 主機登記的公司ID
        /// </summary>
        [JsonProperty(PropertyName = "CompanyID")]
        public string CompanyID { get; set; }
        /// <summary>
        /// 子腳本資訊
        /// </summary>
        [JsonProperty(PropertyName = "SubScripts")]
        public List<SubScript> SubScripts { get; set; }
        /// <summary>
        /// 主機所有表格。true 取得所有表格
        /// </summary>
        [JsonProperty(PropertyName = "AllTables")]
        public int AllTables { get; set; }
        /// <summary>
        /// 主機需要更新的表格。true 更新表格需要的欄位
        /// </summary>
        [JsonProperty(PropertyName = "IncludeTables")]
        public int IncludeTables { get; set; }
        /// <summary>
        /// 主機無需更新的表格。true 更新表格除外的欄位
        /// </summary>
        [JsonProperty(PropertyName = "ExcludeTables")]
        public int ExcludeTables { get; set; }
    }
    /// <summary>
    /// One table in a sub-script request. ContainsAllColumns, IncludeColumns and ExcludeColumns are
    /// ints used as flags.
    /// </summary>
    [Serializable]
    public class SubScript
    {
        /// <summary>
        /// 主機表格名稱
        /// </summary>
        [JsonProperty(PropertyName = "TableName")]
        public string TableName { get; set; }
        /// <summary>
        /// 主機以列舉表格成分為準；false以TableName為準 
        /// 主機表格欄位名稱
        /// </summary>
        [JsonProperty(PropertyName = "ColumnNames")]
        public List<string> ColumnNames { get; set; }
        /// <summary>
        /// 主機所有欄位。true 取得所有欄位
        /// </summary>
        [JsonProperty(PropertyName = "ContainsAllColumns")]
        public int ContainsAllColumns { get; set; }
        /// <summary>
        /// 主機需要更新的欄位。true 更新欄位
        /// </summary>
        [JsonProperty(PropertyName = "IncludeColumns")]
        public int IncludeColumns { get; set; }
        /// <summary>
        /// 主機無需更新的欄位。true 除外欄位
        /// </summary>
        [JsonProperty(PropertyName = "ExcludeColumns")]
        public int ExcludeColumns { get; set; }
    }
}
