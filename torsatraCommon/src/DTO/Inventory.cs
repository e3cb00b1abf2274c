/*
 * Carries one inventory row as read from or written to JSON, with each property bound to an
 * upper-case key by JsonProperty; the class has no logic beyond storing the values.
 */
using Newtonsoft.Json;

namespace torsatra.Common.DTO
{
    public class Inventory
    {
        private int _JobId;
        private string _InventoryID;
        private string _InventoryName;
        private string _InventoryType;
        private string _Status;
        private string _LastModifiedDate;

        [JsonProperty(PropertyName = "JOB_ID")]
        public int JobId
        {
            get { return _JobId; }
            set { _JobId = value; }
        }

        [JsonProperty(PropertyName = "INVENTORY_ID")]
        public string InventoryID
        {
            get { return _InventoryID; }
            set { _InventoryID = value; }
        }

        [JsonProperty(PropertyName = "INVENTORY_NAME")]
        public string InventoryName
        {
            get { return _InventoryName; }
            set { _InventoryName = value; }
        }

        /// <summary>
        /// The JSON key here is JOB_TYPE, not an INVENTORY_ key, so payloads must use that name.
        /// </summary>
        [JsonProperty(PropertyName = "JOB_TYPE")]
        public string InventoryType
        {
            get { return _InventoryType; }
            set { _InventoryType = value; }
        }
 
        [JsonProperty(PropertyName = "STATUS")]
        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        /// <summary>
        /// Bound to CREATE_TIME and kept as a string, so no date parsing or formatting happens
        /// here.
        /// </summary>
        [JsonProperty(PropertyName = "CREATE_TIME")]
        public string LastModefiedDate
        {
            get { return _LastModifiedDate; }
            set { _LastModifiedDate = value; }
        }
    }

}
