/*
 * Loads a JSON discovery configuration, normalizes it, and serves lookups and file reads from it.
 * Init deserializes the text, renames the SQLServer database type and expands environment
 * variables in the configured folder. It then indexes discovery sources by short name and
 * normalize configs by file name. SaveCfg rebuilds a configuration from those indexes and the
 * current folder and writes it as formatted JSON. ReadTorsatraConfigFile reads named files from
 * that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.Util;
using torsatra.Common.Model;
using SOLDERALog;

namespace torsatra.Common.Configuration
{
    public class SOLDERADiscCfgMgr
    {
        #region Member Variable      
        private SOLDERADiscCfg _solderaDiscCfg;

        /// <summary>
        /// This is the folder used when the JSON gives none; Init replaces it only for a non-empty
        /// ConfigFolder value.
        /// </summary>
        private string _configFolder = AppDomain.CurrentDomain.BaseDirectory;        
        private DataItem _discItem = new DataItem();
        private DataItem _torsatraCfgItem = new DataItem();

        

        public SOLDERADiscCfgMgr(string bodyString)
        {
            InitByContent(bodyString);
        }
        #endregion


        public void InitByContent(string bodyString)
        {
            StringReader sr = new StringReader(bodyString);
            Init(sr);
        }

        public void Init(TextReader tr)
        {
            var jsonString = tr.ReadToEnd();
            _solderaDiscCfg = CommonUtil.JsonDeserialize<SOLDERADiscCfg>(jsonString);

            foreach (NormalizeConfig nc in _solderaDiscCfg.TorsatraConfigs)
            {
                // The match ignores case, so sqlserver and SQLServer both become MsSqlServer
                // before the configs are indexed.
                if (string.Equals("SQLServer", nc.DatabaseType, StringComparison.OrdinalIgnoreCase))
                {
                    //cannot find definition in Converter but in abstract DB instead
                    nc.DatabaseType = "MsSqlServer";
                }
            }

            // Environment variables are expanded, e.g. %ProgramData%\app becomes the ProgramData
            // path followed by \app. The expanded value is what SaveCfg later writes back.
            if (!string.IsNullOrEmpty(_solderaDiscCfg.ConfigFolder))
            {
                SOLDERALogger.DEFAULT.Debug($"Environment.ExpandEnvironmentVariables(_solderaDiscCfg.ConfigFolder)={Environment.ExpandEnvironmentVariables(_solderaDiscCfg.ConfigFolder)}");
                _configFolder = Environment.ExpandEnvironmentVariables(_solderaDiscCfg.ConfigFolder);
            }
            SOLDERALogger.DEFAULT.Debug($"_solderaDiscCfg.ConfigFolder={_solderaDiscCfg.ConfigFolder}");
            SOLDERALogger.DEFAULT.Debug($"_configFolder={_configFolder}");
            // Both indexes are rebuilt from scratch on each Init, so a second call drops the
            // entries from the first. The keys are ShortName for sources and FileName for configs.
            _discItem = new DataItem();
            foreach (ITDiscoverySource ds in _solderaDiscCfg.DiscoverySources)
            {
                _discItem.SetData(ds.ShortName, ds);
            }

            _torsatraCfgItem = new DataItem();
            foreach (NormalizeConfig nc in _solderaDiscCfg.TorsatraConfigs)
            {
                _torsatraCfgItem.SetData(nc.FileName, nc);
            }
        }

        public static void SaveCfgToFile(string jsonConfigPath, SOLDERADiscCfg solderaDiscCfg)
        {
            // FileMode.Create overwrites an existing file or creates a new one.
            using (StreamWriter swr = new StreamWriter(new FileStream(jsonConfigPath, FileMode.Create, FileAccess.Write)))
            {
                swr.Write(CommonUtil.JsonFormateSerializer(solderaDiscCfg));
            }
            Console.WriteLine($"The configuration file has been saved.[{jsonConfigPath}]");
        }

        public void SaveCfg(string filePath)
        {
            // Replaces the loaded configuration object with one built from the indexes, so
            // GetNormalizeConfigList afterwards returns this rebuilt list.
            _solderaDiscCfg = new SOLDERADiscCfg();
            _solderaDiscCfg.DiscoverySources = new List<ITDiscoverySource>();
            foreach (ITDiscoverySource ds in _discItem.DataValueToList<ITDiscoverySource>())
            {
                _solderaDiscCfg.DiscoverySources.Add(ds);
            }

            _solderaDiscCfg.ConfigFolder = _configFolder;
            _solderaDiscCfg.TorsatraConfigs = new List<NormalizeConfig>();
            foreach (NormalizeConfig nc in _torsatraCfgItem.DataValueToList<NormalizeConfig>())
            {
                _solderaDiscCfg.TorsatraConfigs.Add(nc);
            }
            SaveCfgToFile(filePath, _solderaDiscCfg);
        }
        public void SaveCfg(SOLDERADiscCfg solderaDiscCfg, string filePath)
        {
            SaveCfgToFile(filePath, solderaDiscCfg);
        }

        public ITDiscoverySource GetDiscoverySource(string shortName)
        {
            return _discItem.GetValByKey<ITDiscoverySource>(shortName);
        }
        public IList<ITDiscoverySource> GetDiscoverySourceList()
        {
            return _discItem.DataValueToList<ITDiscoverySource>();
        }

        /// <summary>
        /// The key is the FileName that each config was indexed under in Init.
        /// </summary>
        public NormalizeConfig GetNormalizeConfig(string shortName)
        {
            return _torsatraCfgItem.GetValByKey<NormalizeConfig>(shortName);
        }

        /// <summary>
        /// Returns the configuration object's own list, not a list built from the index.
        /// </summary>
        public IList<NormalizeConfig> GetNormalizeConfigList()
        {
            return _solderaDiscCfg.TorsatraConfigs;
        }


        public string ConfigFolder
        {
            get { return _configFolder; }
            set { _configFolder = value; }
        }

        /// <summary>      
        /// 在配置目录下读取文件内容
        /// </summary>
        public string ReadTorsatraConfigFile(string fileName)
        {
            Console.WriteLine($"Read Config file from the folder=[{ConfigFolder}]...");
            // Path.Combine returns fileName unchanged when it is rooted, so an absolute path
            // bypasses ConfigFolder.
            string filePath = Path.Combine(ConfigFolder, fileName);

            // A missing file is only reported on the console, and the FileStream below then throws
            // FileNotFoundException.
            if (!File.Exists(filePath))
            {
                Console.WriteLine($"File is not found[{filePath}]...");
            }
            using (StreamReader strm = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read)))
            {
                return strm.ReadToEnd();
            }

        }
    }
}
