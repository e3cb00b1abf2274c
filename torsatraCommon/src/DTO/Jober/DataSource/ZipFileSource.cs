/*
 * Describes a zip-file source tagged "ZIP": the archive path, a network share path and its login,
 * and a one-time normalize flag. BaseDataSource.CreateDACConnection has no ZIP case, so it throws
 * for this type.
 */
using System;
using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.DataSource
{
    [Serializable]
    public class ZipFileSource : BaseDataSource
    {
        public ZipFileSource()
        {
            this.DataBaseType = "ZIP";
        }

        [JsonProperty(PropertyName = "ONE_TIME_NORMALIZE")]
        public int OneTimeNormalize { get; set; }

        [JsonProperty(PropertyName = "ZIP_FILE_PATH")]
        public string ZipFilePath { get; set; }

        [JsonProperty(PropertyName = "NETWORK_PATH")]
        public string NetworkPath { get; set; }

        [JsonProperty(PropertyName = "NET_USERNAME")]
        public string NetUsername { get; set; }

        [Encrypt(RSAType = 1)]
        [JsonProperty(PropertyName = "NET_USERPWD")]
        public string NetUserpwd { get; set; }

        /// <summary>
        /// OneTimeNormalize starts at 1 here, but at 0 from the bare constructor.
        /// </summary>
        public static ZipFileSource CreateEmpty()
        {
            return new ZipFileSource
            {
                OneTimeNormalize = (int)1,
                ZipFilePath = "",
                NetworkPath = "",
                NetUsername = "",
                NetUserpwd = ""
            };
        }
    }
}
