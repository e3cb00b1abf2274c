/*
 * Describes an API-style source tagged "API", holding a URL login and a folder-path login, plus a
 * JSON-mapped scope flag kept in a backing field. CreateEmpty gives a blank form with the API
 * enabled and username/password auth. BaseDataSource.CreateDACConnection has no "API" case, so
 * calling it on this type throws NotImplementedException.
 */
using System;
using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.DataSource
{
    [Serializable]
    public class DataSourceAPI : BaseDataSource
    {
        /// <summary>
        /// Backing field for IsScopeApp. It starts at 0, so JSON input without IS_SCOPE_APP leaves
        /// the flag at 0.
        /// </summary>
        private int isScopeApp = 0;

        public DataSourceAPI()
        {
            this.DataBaseType = "API";
        }

        [JsonProperty(PropertyName = "ApiInKey")]
        public string ApiInKey { get; set; }

        [JsonProperty(PropertyName = "ApiInAuthType")]
        public string ApiInAuthType { get; set; }

        [JsonProperty(PropertyName = "IS_ENABLE_API")]
        public int IsEnableApi { get; set; }

        [JsonProperty(PropertyName = "URL")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "USERNAME")]
        public string Username { get; set; }

        [Encrypt(RSAType = 1)][JsonProperty(PropertyName = "PWD")]
        public string Pwd { get; set; }

        [JsonProperty(PropertyName = "FOLDER_PATH")]
        public string FolderPath { get; set; }

        [JsonProperty(PropertyName = "FP_USERNAME")]
        public string FPUsername { get; set; }

        [Encrypt(RSAType = 1)][JsonProperty(PropertyName = "FP_PWD")]
        public string FPPwd { get; set; }
        [JsonProperty(PropertyName = "IS_SCOPE_APP")]
        public int IsScopeApp
        {
            get
            {
                return this.isScopeApp;
            }
            set
            {
                this.isScopeApp = value;
            }
        }
        

        /// <summary>
        /// ApiInAuthType gets the enum member name USERNAME_PASSWORD, while ApiInKey is not
        /// assigned and stays null.
        /// </summary>
        public static DataSourceAPI CreateEmpty()
        {
            return new DataSourceAPI
            {
                ApiInAuthType=APIAuthTypeOptions.USERNAME_PASSWORD.ToString(),
                IsEnableApi = 1,
                Url = "",
                Username = "",
                Pwd = "",
                FolderPath = "",
                FPUsername = "",
                FPPwd = "",
                IsScopeApp = 0
             
            };
        }
    }
}
