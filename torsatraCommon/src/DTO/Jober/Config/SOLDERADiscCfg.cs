/*
 * Groups a configuration folder with two lists, the discovery sources and the configuration file
 * entries, each bound to its own JSON key.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class SOLDERADiscCfg
    {
        /// <summary>
        /// Both lists start empty, so a new instance can be iterated and added to at once. The
        /// setters replace the list and accept null, after which the getter returns null.
        /// </summary>
        private List<ITDiscoverySource> _discSourceList = new List<ITDiscoverySource>();
        private List<NormalizeConfig> _torsatraConfigList = new List<NormalizeConfig>();

        #region Disc Path
        
        [JsonProperty(PropertyName = "CONFIG_FOLDER")]
        public string ConfigFolder { get;set;}

        #endregion

        #region Disc Source
        [JsonProperty(PropertyName = "DISC_SOURCE")]
        public List<ITDiscoverySource> DiscoverySources{
            get{
                return _discSourceList;
            }
            set{
                _discSourceList = value;
            }
        }
        #endregion

        #region SOLDERA Config

        [JsonProperty(PropertyName = "TORSATRA_CONFIG")]
        public List<NormalizeConfig> TorsatraConfigs
        {
            get
            {
                return _torsatraConfigList;
            }
            set
            {
                _torsatraConfigList = value;
            }
        }
        #endregion
    }
}
