/*
 * Holds proxy settings bound to upper-case JSON keys: whether a proxy server or a script is used,
 * its address and port, and optional credentials with a domain.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class ProxyCfg
    {
        /// <summary>
        /// The yes/no choices here are ints, not bools, and ProxyCfg has no CreateEmpty, so a new
        /// instance has 0 flags and null strings.
        /// </summary>
        [JsonProperty(PropertyName = "IS_PROXY_SERVER")]
        public int IsProxyServer { get; set; }
        [JsonProperty(PropertyName = "IS_SCRIPT_PROXY")]
        public int IsScriptProxy { get; set; }
        [JsonProperty(PropertyName = "SCRIPT_FILE_PATH")]
        public string ScriptFilePath { get; set; }
        [JsonProperty(PropertyName = "SERVER_ADDRESS")]
        public string ServerAddress { get; set; }
        [JsonProperty(PropertyName = "PORT")]
        public int Port { get; set; }
        [JsonProperty(PropertyName = "PROXY_CRET")]
        public int IsCredential { get; set; }
        [JsonProperty(PropertyName = "PROXY_USER")]
        public string Username { get; set; }
        [JsonProperty(PropertyName = "PROXY_PASSWORD")]
        [Encrypt]
        public string Password { get; set; }
        [JsonProperty(PropertyName = "PROXY_DOMAIN")]
        public string Domain { get; set; }
    }
}
