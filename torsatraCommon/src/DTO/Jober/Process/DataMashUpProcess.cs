/*
 * Describes a data mash-up job of type DATA_MASHUP. It adds a tool key, a data source type, the
 * extractor configuration file location, a CSV type, and either a database source or a zip file
 * source. DBDataSource is typed as object so JSON can hold any supported source, and its setter
 * turns an incoming JObject into the concrete source class chosen by its DataBaseType. CreateEmpty
 * starts a FILE-type job with empty strings.
 */
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Model;
using torsatra.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace torsatra.Common.DTO.Jober.Process
{
    /// <summary>
    /// JOB Information
    /// </summary>
    [Serializable]
    public class DataMashUpProcess : BaseJobProcess {
        public DataMashUpProcess() {
            this.JobType = "DATA_MASHUP";
        }

        [JsonProperty(PropertyName = "MASHUP_TOOL_KEY")]
        public string MashupToolKey { get; set; }
        [JsonProperty(PropertyName = "DATASOURCE_TYPE")]
        public string DataSourceType { get; set; }

        /// <summary>
        /// Holds either whatever was assigned directly or, after the setter converts a JObject, an
        /// instance of a BaseDataSource subclass.
        /// </summary>
        private object _baseDataSource;
        
        [JsonProperty(PropertyName = "DB_DATASOURCE")]
        [Encrypt]
        public object DBDataSource {
            get
            {
                return _baseDataSource; 
            }
            // Newtonsoft deserializes a JSON object into an object-typed property as a JObject.
            // The setter therefore reads it twice: first as BaseDataSource to learn DataBaseType,
            // then as the concrete class, so a JObject whose DataBaseType is "Oracle" ends up
            // stored as a DataSourceOracle. Values that are not JObjects, null included, are
            // stored unchanged.
            set
            {
                _baseDataSource = value;
                if (_baseDataSource is JObject)
                {
                    BaseDataSource ds = CommonUtil.JsonDeserialize<BaseDataSource>(_baseDataSource.ToString());
                    switch (ds.DataBaseType)
                    {
                        case "DB2":
                            ds = CommonUtil.JsonDeserialize<DataSourceDB2>(_baseDataSource.ToString());
                            break;
                        case "MsSqlServer":
                            ds = CommonUtil.JsonDeserialize<DataSourceMSSQL>(_baseDataSource.ToString());
                            break;
                        case "MySQL":
                            ds = CommonUtil.JsonDeserialize<DataSourceMySQL>(_baseDataSource.ToString());
                            break;
                        case "Oracle":
                            ds = CommonUtil.JsonDeserialize<DataSourceOracle>(_baseDataSource.ToString());
                            break;
                        case "Postgres":
                            ds = CommonUtil.JsonDeserialize<DataSourcePostgress>(_baseDataSource.ToString());
                            break;
                        case "Sybase":
                            ds = CommonUtil.JsonDeserialize<DataSourceSyBase>(_baseDataSource.ToString());
                            break;
                        // ZipFileSource is assigned to the BaseDataSource variable, so it is also
                        // one of its subclasses.
                        case "ZIP":
                            ds = CommonUtil.JsonDeserialize<ZipFileSource>(_baseDataSource.ToString());
                            break;
                        // An unknown or missing type throws NotSupportedException; by then the
                        // field already holds the raw JObject from the first assignment.
                        default:
                            throw new NotSupportedException("Unsupported data source type: " + ds.DataBaseType);
                    }
                    _baseDataSource = ds;
                }

            }
        }


        [JsonProperty(PropertyName = "MASH_UP_FILE_SOURCE")]
        [Encrypt]
        public ZipFileSource FileSource { get; set; }

        /// <summary>
        /// 設定檔路徑
        /// </summary>
        [JsonProperty(PropertyName = "EXTRACTOR_FILE_PATH")]
        public string ExtractorConfFilePath { get; set; }
        /// <summary>
        /// 設定檔名
        /// </summary>
        [JsonProperty(PropertyName = "EXTRACTOR_FILE_NAME")]
        public string ExtractorFileName { get; set; }

        [JsonProperty(PropertyName = "MASHUP_CSV_TYPE")]
        public string MashupCSVType { get; set; }


        /// <summary>
        /// Leaves DBDataSource, FileSource and MashupCSVType null.
        /// </summary>
        public static DataMashUpProcess CreateEmpty() {
            DataMashUpProcess data = new DataMashUpProcess();
            data.JobName = "";
            data.JobId = 0;
            data.MashupToolKey = "";
            data.JobType = "DATA_MASHUP";           
            data.DataSourceType = "FILE";
            data.ExtractorConfFilePath = "";
            data.ExtractorFileName = "";
            data.ProcessData = "";          
            return data;
        }
    }
}
