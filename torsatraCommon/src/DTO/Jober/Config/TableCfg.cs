/*
 * Describes one table mapping by type, object, table and CSV names, plus a key DataItem and a list
 * of limit strings, all bound to upper-case JSON keys.
 */
using torsatra.Common.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class TableCfg
    {
        [JsonProperty(PropertyName = "TABLE_TYPE")]
        public string TableType { get; set; }

        [JsonProperty(PropertyName = "OBJECT_NAME")]
        public string ObjectName { get; set; }

        [JsonProperty(PropertyName = "TABLE_NAME")]
        public string TableName { get; set; }

        [JsonProperty(PropertyName = "CSV_NAME")]
        public string CsvName { get; set; }

        [JsonProperty(PropertyName = "KEY_ITEM")]
        public DataItem KeyItem { get; set; }

        [JsonProperty(PropertyName = "LIMIT_LIST")]
        public List<string> LimitList { get; set; }

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static TableCfg CreateEmpty()
        {
            // KeyItem and LimitList are created as new empty objects rather than null, so callers
            // can add entries directly. Each call returns its own instances, so two empty configs
            // share nothing.
            return new TableCfg()
            {
                TableType = "",
                ObjectName = "",
                TableName = "",
                CsvName = "",
                KeyItem = new DataItem(),
                LimitList = new List<string>()
            };
        }

    }
}
