/*
 * Describes one configuration file entry: its type string, version, file id, license fields and
 * XML path, with string constants for the extractor, load, baseline and mashup config types.
 */
using System;
using torsatra.Common.Model;
namespace torsatra.Common.DTO
{
    [Serializable]
    public class ConfigRelation
    {
        /// <summary>
        /// Private, so only code inside this class can read or assign it.
        /// </summary>
        private ConnectionType DBType { get; set; }

        public const string CONFIG_FILE_TYPE_EXTRACTOR_TASK = "EXTRACTOR_TASK";
        public const string CONFIG_FILE_TYPE_LOAD_TASK = "LOAD_TASK";
        public const string CONFIG_FILE_TYPE_EXTRACTOR_BASELINE = "EXTRACTOR_BASELINE";
        public const string CONFIG_FILE_TYPE_LOAD_BASELINE = "LOAD_BASELINE";
        public const string CONFIG_FILE_TYPE_EXTRACTOR_MASHUP = "EXTRACTOR_MASHUP";
        public const string CONFIG_FILE_TYPE_LOAD_MASHUP = "LOAD_MASHUP";

        /// <summary>
        /// A free string; nothing here limits it to the CONFIG_FILE_TYPE constants above.
        /// </summary>
        public string ConfigType { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 檔案ID
        /// </summary>
        public int FileId { get; set; }

        /// <summary>
        /// 授權
        /// </summary>
        public string DISC { get; set; }

        /// <summary>
        /// XML路徑
        /// </summary>
        public string ConfigPath { get; set; }

        /// <summary>
        /// BaseLine必要檔案LicenseLevel為1,一般檔案為空
        /// </summary>
        public int LicenseLevel { get; set; }
    }
}
