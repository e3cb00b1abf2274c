/*
 * Holds desktop and server migration settings, each as a short move flag plus a target string.
 * GetMetaData copies the four values into a DataItem under MIGRATE_ keys.
 */
using torsatra.Common.Model;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class MigrationCfg
    {
        [JsonProperty(PropertyName = "ID")]
        public int Id { get; set; }

        #region Windows Desktop
        [JsonProperty(PropertyName = "MOVE_DESKTOP")]
        public short MoveDesktop { get; set; }

        [JsonProperty(PropertyName = "MIGRATION_DESKTOP_TO")]
        public string MigrationDesktopTo { get; set; }
        #endregion

        #region Windows Server
        [JsonProperty(PropertyName = "MOVE_SERVER")]
        public short MoveServer { get; set; }

        [JsonProperty(PropertyName = "MIGRATION_SERVER_TO")]
        public string MigrationServerTo { get; set; }
        #endregion

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static MigrationCfg CreateEmpty()
        {
            // Id is not set here and keeps its default of 0, matching the zero flags and empty
            // targets.
            return new MigrationCfg()
            {
                MoveDesktop = 0,
                MigrationDesktopTo = "",

                MoveServer = 0,
                MigrationServerTo = ""
            };
        }

        /// <summary>
        /// Id is left out of the metadata. MoveDesktop goes out as MIGRATE_DESKTOP although its
        /// JSON key is MOVE_DESKTOP, and the server pair follows the same pattern.
        /// </summary>
        public DataItem GetMetaData(){
            DataItem metaData = new DataItem();

            // Migrattion
            metaData.SetData("MIGRATE_DESKTOP", MoveDesktop);
            metaData.SetData("MIGRATE_DESKTOP_TO", MigrationDesktopTo);

            metaData.SetData("MIGRATE_SERVER", MoveServer);
            metaData.SetData("MIGRATE_SERVER_TO", MigrationServerTo);
            return metaData;
        }
    }
}
