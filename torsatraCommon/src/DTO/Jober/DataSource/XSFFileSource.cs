/*
 * Describes file- and REST-based sources. XSFFileSource holds an inbound API endpoint, logins for
 * the in, out and exception folders, a batch size, a rule choice, and paths or contents for two
 * transformation configs. APISourceCasper reuses all of these under the "CASPERAPI" tag, and
 * APISourceILMT extends DataSourceAPI under "ILMTAPI" with one extra path. The XSF constructors
 * set the tag, start the exception path at null and start the exception list empty. None of these
 * tags has a case in BaseDataSource.CreateDACConnection, so it throws for them.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.DataSource
{
    [Serializable]
    public class XSFFileSource : BaseDataSource
    {
        public XSFFileSource()
        {
            this.DataBaseType = "XSF";
            // A freshly built instance has a non-null, empty exception list to add to.
            this.PathXSFException = null;
            this.CollXSFException = new List<string>();
        }

        [JsonProperty(PropertyName = "ApiInUri")]
        public string ApiInUri { get; set; }


        [JsonProperty(PropertyName = "ApiInKey")]
        public string ApiInKey { get; set; }

        [JsonProperty(PropertyName = "ApiInAuthType")]
        public string ApiInAuthType { get; set; }

        [JsonProperty(PropertyName = "ApiInUserName")]
        public string ApiInUserName { get; set; }

        [JsonProperty(PropertyName = "ApiInPassword")]
        public string ApiInPassword { get; set; }

        //
        // Các tham số liên quan tới IN Folder
        //

        [JsonProperty(PropertyName = "IN_FOLDER")]
        public string InFolder { get; set; }

        [JsonProperty(PropertyName = "IN_USER")]
        public string InUser { get; set; }

        [Encrypt(RSAType = 1)][JsonProperty(PropertyName = "IN_PASSWORD")]
        public string InPassword { get; set; }

        [JsonProperty(PropertyName = "OUT_FOLDER")]
        public string OutFolder { get; set; }

        [JsonProperty(PropertyName = "OUT_USER")]
        public string OutUser { get; set; }

        [Encrypt(RSAType = 1)][JsonProperty(PropertyName = "OUT_PASSWORD")]
        public string OutPassword { get; set; }

        /// <summary>
        /// CreateEmpty sets this to -1, while the bare constructor leaves it at 0.
        /// </summary>
        [JsonProperty(PropertyName = "BATCH_SIZE")]
        public int BatchSize { get; set; }

        /// <summary>
        /// Stored as an enum member name; CreateEmpty uses RulesOptions.UPDATE, i.e. the text
        /// "UPDATE".
        /// </summary>
        [JsonProperty(PropertyName = "RULES")]
        public string Rules { get; set; }



        [JsonProperty(PropertyName = "PathXSFException")]
        public String PathXSFException { get; set; }

        // XSF Exception Interface
        //
        [JsonProperty(PropertyName = "OUT_EXCEPTION_USER")]
        public string OutExceptionUser { get; set; }
        [JsonProperty(PropertyName = "OUT_EXCEPTION_PASSWORD")]
        [Encrypt(RSAType = 1)]
        public string OutExceptionPassword { get; set; }
        /// <summary>
        /// JSON that carries an explicit null for this key replaces the empty list with null.
        /// </summary>
        [JsonProperty(PropertyName = "CollXSFException")]
        public List<String> CollXSFException { get; set; }
        // MTS-748: added for Multi-DataSource
        [JsonProperty(PropertyName = "SencondaryDataBaseType")]
        public String SencondaryDataBaseType { get; set; }

        [JsonProperty(PropertyName = "ConfigFileNameXSFPuz")]
        public string ConfigFileNameXSFPuz { get; set; }

        [JsonProperty(PropertyName = "ConfigFileNameXSFAdp")]
        public string ConfigFileNameXSFAdp { get; set; }

        [JsonProperty(PropertyName = "ConfigFileNameXSFPuz_Path")]
        public string ConfigFileNameXSFPuz_Path { get; set; }

        [JsonProperty(PropertyName = "ConfigFileNameXSFAdp_Path")]
        public string ConfigFileNameXSFAdp_Path { get; set; }

        [JsonProperty(PropertyName = "PuzzleTransConfigContent")]
        public string PuzzleTransConfigContent { get; set; }

        [JsonProperty(PropertyName = "AdapterTransConfigContent")]
        public string AdapterTransConfigContent { get; set; }

        /// <summary>
        /// Typed as object and without JsonProperty, so Newtonsoft serializes whatever is stored
        /// here under the property name itself.
        /// </summary>
        public Object PuzzleTransConfigObject { get; set; }
        public Object AdapterTransConfigObject { get; set; }

        /// <summary>
        /// Fills the API fields, the in and out folder fields and the puzzle config path. The
        /// exception user and password, the adapter path and both content strings stay null.
        /// </summary>
        public static XSFFileSource CreateEmpty()
        {
            return new XSFFileSource
            {
                ApiInUri = "",
                ApiInUserName = "",
                ApiInPassword = "",
                ApiInAuthType = APIAuthTypeOptions.USERNAME_PASSWORD.ToString(),
                ApiInKey = "",
                ConfigFileNameXSFPuz_Path = "",
                InFolder = "",
                InUser = "",
                InPassword = "",
                OutFolder = "",
                OutUser = "",
                OutPassword = "",
                BatchSize = -1,
                Rules = RulesOptions.UPDATE.ToString()

            };
        }

        /// <summary>
        /// A read-only property computed on each read: any non-empty ApiInUri gives "RESTFUL API",
        /// while null or empty gives "HPUD XSF". It has no setter, but Newtonsoft still writes it
        /// out when serializing.
        /// </summary>
        public String SubTitle {
            get {
                if(!string.IsNullOrEmpty(ApiInUri ))
                {
                    return "RESTFUL API";
                }
                else
                {
                    return "HPUD XSF";
                }
            }
        }
    }

    [Serializable]
    public class APISourceCasper : XSFFileSource
    {
        /// <summary>
        /// The base constructor runs first and sets "XSF"; this overwrites the tag with "CASPERAPI"
        /// and repeats the exception-field setup.
        /// </summary>
        public APISourceCasper()
        {
            this.DataBaseType = "CASPERAPI";
            this.PathXSFException = null;
            this.CollXSFException = new List<string>();
        }
        /// <summary>
        /// Uses the same defaults as XSFFileSource.CreateEmpty but builds an APISourceCasper, so
        /// the tag stays "CASPERAPI".
        /// </summary>
        public static APISourceCasper CreateEmpty()
        {
            return new APISourceCasper
            {
                ApiInUri = "",
                ApiInUserName = "",
                ApiInPassword = "",
                ApiInAuthType = APIAuthTypeOptions.USERNAME_PASSWORD.ToString(),
                ApiInKey = "",
                ConfigFileNameXSFPuz_Path = "",
                InFolder = "",
                InUser = "",
                InPassword = "",
                OutFolder = "",
                OutUser = "",
                OutPassword = "",
                BatchSize = -1,
                Rules = RulesOptions.UPDATE.ToString()

            };
        }
    }
    [Serializable]
    public class APISourceILMT : DataSourceAPI
    {
        /// <summary>
        /// The DataSourceAPI constructor runs first and sets "API"; this overwrites the tag with
        /// "ILMTAPI".
        /// </summary>
        public APISourceILMT()
        {
            this.DataBaseType = "ILMTAPI";
        }

        [JsonProperty(PropertyName = "ConfigFileNameRestAuth_Path")]
        public string ConfigFileNameRestAuth_Path { get; set; }

        /// <summary>
        /// Unlike DataSourceAPI.CreateEmpty, this does not set ApiInAuthType, so it stays null;
        /// ConfigFileNameRestAuth_Path also stays null.
        /// </summary>
        public static APISourceILMT CreateEmpty()
        {
            return new APISourceILMT
            {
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
