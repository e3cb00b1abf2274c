/*
 * Holds output choices as short flags with folder paths, bound to JSON keys. GetMetaData re-keys
 * them into a DataItem, and CreateEmpty gives zero flags and empty paths.
 */
using torsatra.Common.Model;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class OutputFormatCfg
    {
        [JsonProperty(PropertyName = "CHECKED_AUTO_POPU_BI")]
        public short CheckedAutoPopuBI { get; set; }

        [JsonProperty(PropertyName = "CHECKED_ACTIVE_SSRS")]
        public short CheckedActiveSSRS { get; set; }

        [JsonProperty(PropertyName = "CHECKED_AUTO_EXPORT_RESULT")]
        public short CheckedAutoExportResult { get; set; }

        [JsonProperty(PropertyName = "EXPORT_RESULT_PATH")]
        public string ResultFolderPath { get; set; }

        /// <summary>
        /// Each export flag pairs with the path property after it, and the path is stored whether
        /// or not its flag is set.
        /// </summary>
        [JsonProperty(PropertyName = "CHECKED_AUTO_EXPORT_EXCEL")]
        public short CheckedAutoExportExcel { get; set; }

        [JsonProperty(PropertyName = "EXPORT_EXCEL_PATH")]
        public string ResultExcelPath { get; set; }

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static OutputFormatCfg CreateEmpty()
        {
            return new OutputFormatCfg()
            {
                CheckedAutoPopuBI = 0,

                CheckedActiveSSRS = 0,

                CheckedAutoExportResult = 0,
                ResultFolderPath = "",

                CheckedAutoExportExcel = 0,
                ResultExcelPath = ""
            };
        }


        /// <summary>
        /// Each JSON key maps to a shorter metadata key: CHECKED_AUTO_POPU_BI to ANALYZE and
        /// CHECKED_ACTIVE_SSRS to SSRS. CHECKED_AUTO_EXPORT_RESULT with EXPORT_RESULT_PATH map to
        /// CSV and CSV_PATH, and CHECKED_AUTO_EXPORT_EXCEL with EXPORT_EXCEL_PATH map to POWERPIVOT
        /// and POWERPIVOT_PATH.
        /// </summary>
        public DataItem GetMetaData(){
            DataItem metaData = new DataItem();

            metaData.SetData("ANALYZE", CheckedAutoPopuBI);
            metaData.SetData("SSRS", CheckedActiveSSRS);
            metaData.SetData("CSV", CheckedAutoExportResult);
            metaData.SetData("CSV_PATH", ResultFolderPath);
            metaData.SetData("POWERPIVOT", CheckedAutoExportExcel);
            metaData.SetData("POWERPIVOT_PATH", ResultExcelPath);
            return metaData;
        }

    }
}
