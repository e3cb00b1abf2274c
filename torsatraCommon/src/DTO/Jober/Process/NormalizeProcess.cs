/*
 * Holds the settings of a job whose JobType is "NORMALIZE". Its DataSource is typed as object so
 * that JSON can carry any of several source kinds. When Newtonsoft hands the setter a JObject, the
 * setter reads DataBaseType and replaces the raw object with the matching concrete BaseDataSource
 * subclass. CreateEmpty builds a default job with an MSSQL source. FillNormalizeProcess converts
 * any BaseJobProcess into this type by a JSON round trip, which sends its data source through the
 * same setter.
 */
using System;
using System.Collections.Generic;
using torsatra.Common.Configuration;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace torsatra.Common.DTO.Jober.Process
{
    [Serializable]
    public class NormalizeProcess : BaseJobProcess
    {
        public NormalizeProcess()
        {
            this.JobType = "NORMALIZE";
        }
        [JsonProperty(PropertyName = "DISCOVERY_TOOL_KEY")]
        public string DiscoveryToolKey { get; set; }
        [JsonProperty(PropertyName = "DISCOVERY_FILE")]
        public string DiscoveryConfig { get; set; }
        /// <summary>
        /// Backing store for DataSource. It holds whatever was assigned, or, after a JObject was
        /// assigned, the typed source built from it.
        /// </summary>
        private object _baseDataSource;

        [Encrypt]
        [JsonProperty(PropertyName = "DATASOURCE")]
        public object DataSource {
            // Works in two passes on a JObject. It first parses the JSON as BaseDataSource to read
            // DataBaseType, then parses the same JSON text again as the chosen subclass, so fields
            // that only the subclass has survive. For example, JSON whose DataBaseType is "Oracle"
            // ends up as a DataSourceOracle. Any value that is not a JObject, including an already
            // typed source or null, is stored unchanged.
            set
            {
                _baseDataSource = value;
                if(_baseDataSource is JObject)
                {
                    BaseDataSource dataSource = CommonUtil.JsonDeserialize<BaseDataSource>(_baseDataSource.ToString());
                    // Matching is exact and case-sensitive. A missing (null) DataBaseType, or an
                    // unlisted value such as "oracle", falls to default and throws
                    // NotImplementedException, and _baseDataSource is left holding the raw
                    // JObject.
                    switch (dataSource.DataBaseType)
                    {
                        case "DB2":
                            dataSource = CommonUtil.JsonDeserialize<DataSourceDB2>(_baseDataSource.ToString());
                            break;
                        case "MsSqlServer":
                            dataSource = CommonUtil.JsonDeserialize<DataSourceMSSQL>(_baseDataSource.ToString());
                            break;
                        case "MySQL":
                            dataSource = CommonUtil.JsonDeserialize<DataSourceMySQL>(_baseDataSource.ToString());
                            break;
                        case "Oracle":
                            dataSource = CommonUtil.JsonDeserialize<DataSourceOracle>(_baseDataSource.ToString());
                            break;
                        case "Postgres":
                            dataSource = CommonUtil.JsonDeserialize<DataSourcePostgress>(_baseDataSource.ToString());
                            break;
                        case "Sybase":
                            dataSource = CommonUtil.JsonDeserialize<DataSourceSyBase>(_baseDataSource.ToString());
                            break;
                        case "ZIP":
                            dataSource = CommonUtil.JsonDeserialize<ZipFileSource>(_baseDataSource.ToString());
                            break;
                        case "API":
                            dataSource = CommonUtil.JsonDeserialize<DataSourceAPI>(_baseDataSource.ToString());
                            break;
                        case "CASPERAPI":
                            dataSource = CommonUtil.JsonDeserialize<APISourceCasper>(_baseDataSource.ToString());
                            break;
                        case "ILMTAPI":
                            dataSource = CommonUtil.JsonDeserialize<APISourceILMT>(_baseDataSource.ToString());
                            break;
                        case "XSF":
                            // XSF sources also get SencondaryDataBaseType from the connection type
                            // in the loaded NormConfig. This branch therefore loads configuration
                            // on every XSF assignment, and any failure in that load propagates out
                            // of the setter.
                            dataSource = CommonUtil.JsonDeserialize<XSFFileSource>(_baseDataSource.ToString());
                            ((XSFFileSource)dataSource).SencondaryDataBaseType = NormConfig.Load().Instance.Normalize.NDBDBA_DBConnection.ConnectionType.ToString();
                            break;
                        case "Athena":
                            dataSource = CommonUtil.JsonDeserialize<DataSourceAthena>(_baseDataSource.ToString());
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                    // Replacing the JObject with the typed object means that later reads and
                    // serialization see the concrete class.
                    _baseDataSource = dataSource;
                }
            }
            get
            {
                return _baseDataSource;
            }
        }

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
        /// Serializes any BaseJobProcess to JSON and reads it back as a NormalizeProcess. Shared
        /// keys carry over, and the DATASOURCE object is resolved by the DataSource setter.
        /// </summary>
        public static NormalizeProcess FillNormalizeProcess(BaseJobProcess baseJobProcess)
        {
            var json = CommonUtil.JsonSerializer(baseJobProcess);
            return CommonUtil.JsonDeserialize<NormalizeProcess>(json);
        }

        /// <summary>
        /// Sets JobType again to the value the constructor already gives. The DataSourceMSSQL
        /// assigned here is not a JObject, so the setter stores it without the type switch.
        /// </summary>
        public static NormalizeProcess CreateEmpty()
        {
            return new NormalizeProcess()
            {
                JobId = 0,
                JobType = "NORMALIZE",
                JobName = "Normalize",
                CombineTo = 0,
                ActivateDeduping = 0,
                CombineDedupingKey = "",
                CombineList = new List<JobCombine>(),

                DiscoveryToolKey = "",
                DiscoveryConfig = "",
                DataSource = DataSourceMSSQL.CreateEmpty(),
                ExtractorConfFilePath = "",
                ExtractorFileName = "",
                Inventory = InventoryCfg.CreateEmpty(),
                Metering = MeteringCfg.CreateEmpty(),
                Migration = MigrationCfg.CreateEmpty(),
                OutputFormat = OutputFormatCfg.CreateEmpty(),
                LastInfo = "",
            };
        }
    }
}
