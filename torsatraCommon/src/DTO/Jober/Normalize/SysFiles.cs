using torsatra.Common.Util;
using Newtonsoft.Json;
using System;

namespace torsatra.Common.DTO.Jober.Normalize
{
    /// <summary>
    /// 工作流程檔
    /// </summary>
    [Serializable]
    public class SysFiles
    {
        /// <summary>
        /// 編號
        /// </summary>
        [JsonProperty(PropertyName = "ID")]
        public int Id { get; set; }        
        /// <summary>
        /// 檔案名稱
        /// </summary>
        [JsonProperty(PropertyName = "FILE_NAME")]
        public string FileName { get; set; }
        /// <summary>
        /// 檔案路徑，限定在BMS的指定資料夾，防止相對路徑的麻煩
        /// </summary>
        [JsonProperty(PropertyName = "FILE_PATH")]
        public string FilePath { get; set; }

        /*
         * BMS的主流程檔案
         * BMS的處理器設定檔案
        */
        /// <summary>
        /// 檔案型態
        /// </summary>
        [JsonProperty(PropertyName = "FILE_TYPE")]
        public string FileType { get; set; }

        /// <summary>
        /// 工作流程檔案的JSON內容
        /// </summary>
        [JsonProperty(PropertyName = "FILE_JSON_DATA")]
        public string FileJsonData { get; set; }
        /// <summary>
        /// 狀態
        /// </summary>
        [JsonProperty(PropertyName = "STATUS")]
        public string Status { get; set; }
        /// <summary>
        /// 保留flag
        /// </summary>
        [JsonProperty(PropertyName = "RESERVE_INT1")]
        public int ReserveInt1 { get; set; }
        /// <summary>
        /// 保留flag
        /// </summary>
        [JsonProperty(PropertyName = "RESERVE_INT2")]
        public int ReserveInt2 { get; set; }
        /// <summary>
        /// 保留欄位
        /// </summary>
        [JsonProperty(PropertyName = "RESERVE_STR")]
        public string ReserveStr { get; set; }
        /// <summary>
        /// 更新時間
        /// </summary>
        [JsonProperty(PropertyName = "UPDATE_TIME")]
        public DateTime UpdateTime { get; set; }
        /// <summary>
        /// 建立時間
        /// </summary>
        [JsonProperty(PropertyName = "CREATE_TIME")]
        public DateTime CreateTime { get; set; }
    }
}
