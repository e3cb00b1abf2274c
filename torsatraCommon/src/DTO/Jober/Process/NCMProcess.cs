/*
 * Holds the settings of a job whose JobType is "NCM", mapped to upper-case JSON keys by Newtonsoft
 * attributes. Its data source is typed directly as DataSourceMSSQL, and a keyed map of further
 * MSSQL sources sits beside it in SCCMServers. CreateEmpty builds a default instance whose nested
 * configs come from their own CreateEmpty methods. FillNormalizeProcess turns any BaseJobProcess
 * into a NormalizeProcess by a JSON round trip.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Util;
using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.Process
{
    [Serializable]
    [XmlRoot(IsNullable = true)]
    public class NCMProcess : BaseJobProcess
    {
        /// <summary>
        /// Newtonsoft runs this constructor before it applies JSON values, so a deserialized
        /// instance starts as "NCM" and keeps that unless the JSON sets JobType itself.
        /// </summary>
        public NCMProcess()
        {
            this.JobType = "NCM";
        }
        /// <summary>
        /// Initialized here so that an instance whose JSON lacks SCCM_SERVERS still returns an
        /// empty map. The setter accepts null, after which the getter returns null.
        /// </summary>
        private Dictionary<string, DataSourceMSSQL> _sccmServers = new Dictionary<string, DataSourceMSSQL>();
        [JsonProperty(PropertyName = "SCCM_SERVERS")]
        public Dictionary<string, DataSourceMSSQL> SCCMServers
        {
            get { return _sccmServers; }
            set { _sccmServers = value; }
        }
        [JsonProperty(PropertyName = "DISCOVERY_TOOL_KEY")]
        public string DiscoveryToolKey { get; set; }
        [JsonProperty(PropertyName = "DISCOVERY_FILE")]
        public string DiscoveryConfig { get; set; }
        /// <summary>
        /// Typed as DataSourceMSSQL, so JSON under DATASOURCE binds straight to that class with
        /// none of the type switching that NormalizeProcess and POProcess do.
        /// </summary>
        [Encrypt]
        [JsonProperty(PropertyName = "DATASOURCE")]
        public DataSourceMSSQL DataSource { set; get; }
        [JsonProperty(PropertyName = "EXTRACTOR_FILE_PATH")]
        public string ExtractorConfFilePath { get; set; }
        [JsonProperty(PropertyName = "EXTRACTOR_FILE_NAME")]
        public string ExtractorFileName { get; set; }
        [JsonProperty(PropertyName = "INVENTORY")]
        public InventoryCfg Inventory { get; set; }
        [JsonProperty(PropertyName = "METERING")]
        public MeteringCfg Metering { get; set; }
        [JsonProperty(PropertyName = "MIGRATION")]
        public MigrationCfg Migration { get; set; }
        [JsonProperty(PropertyName = "OUTPUT_FORMAT")]
        public OutputFormatCfg OutputFormat { get; set; }
        [JsonProperty(PropertyName = "METERING_ID")]
        public int MeteringId { get; set; }
        [JsonProperty(PropertyName = "MIGRATION_ID")]
        public int MigrationId { get; set; }

        /// <summary>
        /// Serializes the given job to JSON and reads it back as a NormalizeProcess rather than an
        /// NCMProcess. Keys the two types share carry over, and a DATASOURCE object in the JSON
        /// reaches NormalizeProcess.DataSource, whose setter picks the concrete source type.
        /// </summary>
        public static NormalizeProcess FillNormalizeProcess(BaseJobProcess baseJobProcess)
        {
            var json = CommonUtil.JsonSerializer(baseJobProcess);
            return CommonUtil.JsonDeserialize<NormalizeProcess>(json);
        }

        /// <summary>
        /// Returns a fresh default job with id 0, empty strings rather than nulls, an empty combine
        /// list and SCCM map, and nested configs from their own CreateEmpty methods, so callers can
        /// read these members without null checks.
        /// </summary>
        public static NCMProcess CreateEmpty()
        {
            return new NCMProcess()
            {
                JobId = 0,
                JobName = "Normalize CM",
                CombineTo = 0,
                ActivateDeduping = 0,
                CombineDedupingKey = "",
                CombineList = new List<JobCombine>(),

                DiscoveryToolKey = "Normalize CM,3",
                DiscoveryConfig = "",
                DataSource = DataSourceMSSQL.CreateEmpty(),
                ExtractorConfFilePath = "",
                ExtractorFileName = "",
                Inventory = InventoryCfg.CreateEmpty(),
                Metering = MeteringCfg.CreateEmpty(),
                Migration = MigrationCfg.CreateEmpty(),
                OutputFormat = OutputFormatCfg.CreateEmpty(),
                SCCMServers = new Dictionary<string, DataSourceMSSQL>(),
                LastInfo = "",
            };
        }
    }
}
