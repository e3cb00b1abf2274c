/*
 * Describes a catalog job of type SYNCHRONIZE, adding update, unmatch-upload, SSL and HTTP
 * connection settings, and software and hardware lifecycle options to the shared job fields. The
 * lifecycle and version options are strings backed by fields with initial values. An object made
 * by the constructor, or by deserializing JSON that lacks those keys, therefore still carries the
 * defaults, while JSON that includes a key overwrites it. CreateEmpty sets the remaining fields to
 * fixed starting values and repeats the lifecycle defaults explicitly.
 */
using Newtonsoft.Json;
using System;

namespace torsatra.Common.DTO.Jober.Process
{
    [Serializable]
    public class CatalogProcess : BaseJobProcess
    {

        /// <summary>
        /// Because JobType is set here, any instance, including one Newtonsoft creates before
        /// reading JSON, reports SYNCHRONIZE until a JOB_TYPE value in the input replaces it.
        /// </summary>
        public CatalogProcess() {
            this.JobType = "SYNCHRONIZE";
        }

        /// <summary>
        /// Flag-like settings in this class are stored as ints rather than bools; CreateEmpty
        /// starts IsUpdateCatalog at 0.
        /// </summary>
        [JsonProperty(PropertyName = "IS_UPDATE_CATALOG")]
        public int IsUpdateCatalog { get; set; }
        [JsonProperty(PropertyName = "IS_UPDATE_SOFTWARE_OFF")]
        public int IsUpdateSoftwareOff { get; set; }
        [JsonProperty(PropertyName = "IS_UPDATE_SOFTWARE_ON")]
        public int IsUpdateSoftwareOn { get; set; }
        [JsonProperty(PropertyName = "UPDATE_TYPE")]
        public string UpdateType { get; set; }
        /// <summary>
        /// The property name differs from its JSON key: IsUploadUnmatch is read and written as
        /// AUTO_SEND_UNMATCH.
        /// </summary>
        [JsonProperty(PropertyName = "AUTO_SEND_UNMATCH")]
        public int IsUploadUnmatch { get; set; }
        /// <summary>
        /// Stored JSON must use the key exactly as spelled here, UNMATCH_DICRECTORY, or the
        /// directory is not bound.
        /// </summary>
        [JsonProperty(PropertyName = "UNMATCH_DICRECTORY")]
        public string UnmatchDirectory { get; set; }
        /// <summary>
        /// CheckSSL and EnableType are strings; CreateEmpty sets them to "Y" and "SSL", with
        /// SSLPort 443 and HTTPPort 800.
        /// </summary>
        [JsonProperty(PropertyName = "CHECK_SSL")]
        public string CheckSSL { get; set; }
        [JsonProperty(PropertyName = "ENABLE_TYPE")]
        public string EnableType { get; set; }
        [JsonProperty(PropertyName = "SSL_PORT")]
        public int SSLPort { get; set; }
        [JsonProperty(PropertyName = "HTTP_PORT")]
        public int HTTPPort { get; set; }

        /// <summary>
        /// Each backing field's initial value is the default kept when deserialized JSON has no
        /// matching key. The same holds for every lifecycle and version setting below.
        /// </summary>
        private string enableSoftware = "1";
        [JsonProperty(PropertyName = "ENABLE_SOFTWARE")]
        public string EnableSoftware
        {
            get { return enableSoftware; }
            set { enableSoftware = value; }
        }

        private string enableSoftwareLifecycle = "1";
        [JsonProperty(PropertyName = "ENABLE_SOFTWARE_LIFECYCLE")]
        public string EnableSoftwareLifecycle
        {
            get { return enableSoftwareLifecycle; }
            set { enableSoftwareLifecycle = value; }
        }

        private string isDefaultSoftwareLifecycle = "1";
        [JsonProperty(PropertyName = "IS_DEFAULT_SOFTWARE_LIFECYCLE")]
        public string IsDefaultSoftwareLifecycle
        {
            get { return isDefaultSoftwareLifecycle; }
            set { isDefaultSoftwareLifecycle = value; }
        }
        /// <summary>
        /// Defaults to "47", held as a string, alongside the unit "MONTHS" in
        /// SoftwareLifecycleUnit.
        /// </summary>
        private string softwareLifecycle = "47";
        [JsonProperty(PropertyName = "SOFTWARE_LIFECYCLE")]
        public string SoftwareLifecycle
        {
            get { return softwareLifecycle; }
            set { softwareLifecycle = value; }
        }
        private string softwareLifecycleUnit = "MONTHS";
        [JsonProperty(PropertyName = "SOFTWARE_LIFECYCLE_UNIT")]
        public string SoftwareLifecycleUnit
        {
            get { return softwareLifecycleUnit; }
            set { softwareLifecycleUnit = value; }
        }

        private string enableSoftwareVersion = "1";
        [JsonProperty(PropertyName = "ENABLE_SOFTWARE_VERSION")]
        public string EnableSoftwareVersion
        {
            get { return enableSoftwareVersion; }
            set { enableSoftwareVersion = value; }
        }
        private string isDefaultSoftwareVersion = "1";
        [JsonProperty(PropertyName = "IS_DEFAULT_SOFTWARE_VERSION")]
        public string IsDefaultSoftwareVersion
        {
            get { return isDefaultSoftwareVersion; }
            set { isDefaultSoftwareVersion = value; }
        }
        /// <summary>
        /// Defaults to "7", alongside the unit "VERSIONS" in SoftwareVersionIncrementsUnit.
        /// </summary>
        private string softwareVersionIncrements = "7";
        [JsonProperty(PropertyName = "SOFTWARE_VERSION_INCREMENTS")]
        public string SoftwareVersionIncrements
        {
            get { return softwareVersionIncrements; }
            set { softwareVersionIncrements = value; }
        }
        private string softwareVersionIncrementsUnit = "VERSIONS";
        [JsonProperty(PropertyName = "SOFTWARE_VERSION_INCREMENTS_UNIT")]
        public string SoftwareVersionIncrementsUnit
        {
            get { return softwareVersionIncrementsUnit; }
            set { softwareVersionIncrementsUnit = value; }
        }
        private string enableHardware = "1";
        [JsonProperty(PropertyName = "ENABLE_HARDWARE")]
        public string EnableHardware
        {
            get { return enableHardware; }
            set { enableHardware = value; }
        }
        private string enableHardwareLifecycle = "1";
        [JsonProperty(PropertyName = "ENABLE_HARDWARE_LIFECYCLE")]
        public string EnableHardwareLifecycle
        {
            get { return enableHardwareLifecycle; }
            set { enableHardwareLifecycle = value; }
        }
        private string isDefaultHardwareLifecycle = "1";
        [JsonProperty(PropertyName = "IS_DEFAULT_HARDWARE_LIFECYCLE")]
        public string IsDefaultHardwareLifecycle
        {
            get { return isDefaultHardwareLifecycle; }
            set { isDefaultHardwareLifecycle = value; }
        }
        /// <summary>
        /// Defaults to "99", alongside the unit "MONTHS" in HardwareLifecycleUnit.
        /// </summary>
        private string hardwareLifecycle = "99";
        [JsonProperty(PropertyName = "HARDWARE_LIFECYCLE")]
        public string HardwareLifecycle
        {
            get { return hardwareLifecycle; }
            set { hardwareLifecycle = value; }
        }
        private string hardwareLifecycleUnit = "MONTHS";
        [JsonProperty(PropertyName = "HARDWARE_LIFECYCLE_UNIT")]
        public string HardwareLifecycleUnit
        {
            get { return hardwareLifecycleUnit; }
            set { hardwareLifecycleUnit = value; }
        }    
        /// <summary>
        /// "AUTO_SEND_NORMALIZE_STATS"
        /// Normalize時,是否自動上傳統計資料
        /// </summary>
        [JsonProperty(PropertyName = "AUTO_SEND_NORMALIZE_STATS")]
        public int AutoSendNormalizeStats { get; set; }


        /// <summary>
        /// Builds a catalog job with JobId 0, the name Catalog, deduping off and a FULL update
        /// type. It turns SSL checking on with port 443 and HTTP port 800, and leaves unmatch
        /// upload off with C:/program file/ as the directory. AutoSendNormalizeStats,
        /// IsUpdateSoftwareOff, IsUpdateSoftwareOn and SchId are not set, so they stay 0.
        /// CombineList stays null, which GetMetaData turns into an empty priority list.
        /// </summary>
        public static CatalogProcess CreateEmpty() {
            CatalogProcess data = new CatalogProcess();
            // JobType is already SYNCHRONIZE from the constructor; this line sets the same value
            // again.
            data.JobType  = "SYNCHRONIZE";            
            data.JobId = 0;
            data.JobName = "Catalog";
            data.CombineTo = 0;
            data.ActivateDeduping = 0;
            data.CombineDedupingKey = "";
            data.LastInfo = "";

            data.IsUpdateCatalog = 0;
            data.IsUploadUnmatch = 0;
            data.UpdateType = "FULL";
            data.UnmatchDirectory = "C:/program file/";
            data.CheckSSL = "Y";
            data.EnableType = "SSL";
            data.SSLPort = 443;
            data.HTTPPort = 800;

            // These assignments match the backing-field initial values, so the empty instance is
            // the same whether or not these lines run.
            data.EnableSoftware = "1";
            data.EnableSoftwareLifecycle ="1";
            data.IsDefaultSoftwareLifecycle="1";
            data.SoftwareLifecycle ="47";
            data.SoftwareLifecycleUnit = "MONTHS";
            data.EnableSoftwareVersion ="1";
            data.IsDefaultSoftwareVersion = "1";
            data.SoftwareVersionIncrements = "7";
            data.SoftwareVersionIncrementsUnit="VERSIONS";
            data.EnableHardware="1";
            data.EnableHardwareLifecycle="1";
            data.IsDefaultHardwareLifecycle="1";
            data.HardwareLifecycle="99";
            data.HardwareLifecycleUnit="MONTHS";            

            return data;
        }
    }
}
