/*
 * Holds the settings of a job whose JobType is "PURCHASE_ORDER". Its DataSource is polymorphic and
 * is resolved the same way as in NormalizeProcess, but over a shorter list of types. Beside it sit
 * a separately typed FileSource and a DataSourceType string, and nothing here keeps DataSourceType
 * in step with DataSource, so each is set on its own. CreateEmpty gives a default job with
 * DataSourceType "FILE" and no data source.
 */
using System;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace torsatra.Common.DTO.Jober.Process
{
    [Serializable]
    public class POProcess : BaseJobProcess
    {
        public POProcess()
        {
            this.JobType = "PURCHASE_ORDER";
        }
        [JsonProperty(PropertyName = "PO_TOOL_KEY")]
        public string POToolKey { get; set; }
        [JsonProperty(PropertyName = "DATASOURCE_TYPE")]
        public string DataSourceType { get; set; }

        /// <summary>
        /// Holds the assigned value, or the typed source built from an assigned JObject.
        /// </summary>
        private object _baseDataSource;

        [JsonProperty(PropertyName = "DATASOURCE")]
        [Encrypt]
        public object DataSource
        {
            // A JObject is read once as BaseDataSource for its DataBaseType and again as the
            // matching subclass. Other values, including null, are stored as given.
            set
            {
                _baseDataSource = value;
                if (_baseDataSource is JObject)
                {
                    BaseDataSource dataSource = CommonUtil.JsonDeserialize<BaseDataSource>(_baseDataSource.ToString());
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
                        // FILE and ZIP both yield a ZipFileSource. The API, CASPERAPI, ILMTAPI,
                        // XSF and Athena types that NormalizeProcess accepts are not listed here,
                        // so they throw.
                        case "FILE":
                        case "ZIP":
                            dataSource = CommonUtil.JsonDeserialize<ZipFileSource>(_baseDataSource.ToString());
                            break;
                        // An unknown or null DataBaseType throws NotImplementedException, and by
                        // then _baseDataSource already holds the raw JObject.
                        default:
                            throw new NotImplementedException();
                    }
                    _baseDataSource = dataSource;
                }
            }
            get
            {
                return _baseDataSource;
            }
        }
        /// <summary>
        /// Typed directly as ZipFileSource, so JSON under FILE_SOURCE binds to that class without
        /// the type switch.
        /// </summary>
        [Encrypt]
        [JsonProperty(PropertyName = "FILE_SOURCE")]
        public ZipFileSource FileSource { get; set; }
        [JsonProperty(PropertyName = "PO_CSV_TYPE")]
        public string POCSVType { get; set; }

        [JsonProperty(PropertyName = "EXTRACTOR_FILE_PATH")]
        public string ExtractorConfFilePath { get; set; }
        [JsonProperty(PropertyName = "EXTRACTOR_FILE_NAME")]
        public string ExtractorFileName { get; set; }
        [JsonProperty(PropertyName = "INVENTORY")]
        public InventoryCfg Inventory { get; set; }
        [JsonProperty(PropertyName = "OUTPUT_FORMAT")]
        public OutputFormatCfg OutputFormat { get; set; }

        /// <summary>
        /// Leaves DataSource and FileSource null and does not set the combine-related base members.
        /// ProcessData starts as an empty string.
        /// </summary>
        public static POProcess CreateEmpty()
        {
            return new POProcess()
            {
                JobName = "",
                JobId = 0,
                POToolKey = "",
                JobType = "PURCHASE_ORDER",
                DataSourceType = "FILE",
                ExtractorConfFilePath = "",
                ExtractorFileName = "",
                POCSVType = "",
                ProcessData = "",
                Inventory = InventoryCfg.CreateEmpty(),
                OutputFormat = OutputFormatCfg.CreateEmpty(),
            };
        }
    }
}
