/*
 * Holds inventory job settings bound to JSON and flattens them into a DataItem through
 * GetMetaData, where the comma-separated TrendAnalysis value switches individual schedule flags
 * on. CreateEmpty supplies empty strings and a zero archive period as a starting value.
 */
using torsatra.Common.Model;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class InventoryCfg
    {
        [JsonProperty(PropertyName = "INVENTORY_NAME")]
        public string InventoryName { get; set; }

        #region Inventory Mode
        [JsonProperty(PropertyName = "INVENTORY_MODE")]
        public string InventoryMode { get; set; }
        #endregion

        #region Update Point System
        [JsonProperty(PropertyName = "TREND_ANALYSIS")]
        public string TrendAnalysis { get; set; }
        #endregion

        #region Archive Data
        [JsonProperty(PropertyName = "ARCHIVE_AFTER")]
        public int ArchiveAfter { get; set; }

        [JsonProperty(PropertyName = "ARCHIVE_AFTER_UNIT")]
        public string ArchiveAfterUnit { get; set; }
        #endregion

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static InventoryCfg CreateEmpty()
        {
            return new InventoryCfg()
            {
                InventoryName = "",

                InventoryMode = "",

                TrendAnalysis = "",

                ArchiveAfter = 0,
                ArchiveAfterUnit = ""
            };
        }

        public DataItem GetMetaData(){
            DataItem metaData = new DataItem();

            metaData.SetData("INVENTORY_NAME", InventoryName);
            metaData.SetData("INVENTORY_MODE", InventoryMode);
          
            // Update Point System
            metaData.SetData("SCHEDULE_WEEK", 0);
            metaData.SetData("SCHEDULE_MONTH", 0);
            metaData.SetData("SCHEDULE_QUARTER", 0);
            metaData.SetData("SCHEDULE_YEAR", 0);
            // All four schedule keys are first written as 0, and only then is each name listed in
            // TrendAnalysis written as 1, so the listed names are always the later writes for
            // their keys.
            if(!string.IsNullOrEmpty(TrendAnalysis)){
                // Pieces are used as keys unchanged: "SCHEDULE_WEEK,SCHEDULE_YEAR" writes 1 under
                // those two keys, while spaces or empty pieces between commas would become keys of
                // their own.
                string[] traList =  TrendAnalysis.Split(new char[]{','});
                foreach(string alias in traList){
                    metaData.SetData(alias, 1);
                }
            }

            // Archive Data
            metaData.SetData("UP_TO_INT", ArchiveAfter);
            metaData.SetData("UP_TO_UNIT", ArchiveAfterUnit);

            return metaData;
        }

    }
}
