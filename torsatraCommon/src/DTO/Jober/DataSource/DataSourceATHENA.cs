/*
 * Holds the fields an Athena connection needs, mapped to camel-case JSON keys such as dbName and
 * queryResultLocation. The constructor tags the object "Athena" so that
 * BaseDataSource.CreateDACConnection turns it into an Athena Connection. ApiInAuthType decides
 * which credentials are sent: the AccessKey pair for API_KEY, or the AD_ fields for
 * AD_INTEGRATION.
 */
using System;

using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.DataSource
{
    [Serializable]
    public class DataSourceAthena : BaseDataSource
    {
        public DataSourceAthena()
        {
            this.DataBaseType = "Athena";
        }

        [JsonProperty(PropertyName = "dbName")]
        public string Database { get; set; }

        [JsonProperty(PropertyName = "dbRegion")]
        public string Region { get; set; }

        [JsonProperty(PropertyName = "queryResultLocation")]
        public string OutputS3bucketName { get; set; }

        /// <summary>
        /// Compared in CreateDACConnection against enum member names. CreateEmpty sets it to an
        /// empty string, which matches neither credential branch.
        /// </summary>
        [JsonProperty(PropertyName = "authenticationType")]
        public string ApiInAuthType { get; set; }

        [JsonProperty(PropertyName = "AccessKey")]
        public string ApiInId { get; set; }

        [Encrypt(RSAType = 1)]
        [JsonProperty(PropertyName = "SecretAccessKey")]
        public string ApiInKey { get; set; }


        [JsonProperty(PropertyName = "AD_URL")]
        public string AD_Url { get; set; }

        [JsonProperty(PropertyName = "AD_userName")]
        public string AD_Username { get; set; }

        [Encrypt(RSAType = 1)]
        [JsonProperty(PropertyName = "AD_password")]
        public string AD_Password { get; set; }

        [JsonProperty(PropertyName = "AD_roleARN")]
        public string AD_RoleARN { get; set; }

        [JsonProperty(PropertyName = "AD_principalARN")]
        public string AD_PrincipalARN { get; set; }

        /// <summary>
        /// Region and OutputS3bucketName are not assigned and stay null, yet CreateDACConnection
        /// still adds both as settings.
        /// </summary>
        public static DataSourceAthena CreateEmpty()
        {
            return new DataSourceAthena
            {
                Database = "",
                ApiInAuthType = "",
                ApiInId = "",
                ApiInKey = "",
                AD_Url = "",
                AD_Username = "",
                AD_Password = "",
                AD_RoleARN = "",
                AD_PrincipalARN = "",
               
            };
        }        
    }
}
