using System;
using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.Security
{
    [Serializable]
    public class UserRights
    {
        [JsonProperty(PropertyName = "MATCH_NAME")]
        public string MatchName {
            // With an empty domain, only the user name is returned, without a backslash.
            get { 
                if(string.IsNullOrEmpty(_domain)){
                    return _userName;
                }
                return _domain + "\\" + _userName;
            }
            set { 
                _domain = "";
                if(!string.IsNullOrEmpty(value))
                {
                    if (value.IndexOf("\\") > -1)
                    {
                        _domain = value.Substring(0, value.IndexOf("\\"));
                        _userName = value.Substring(value.IndexOf("\\") + 1);
                    }
                    else
                    {
                        _userName = value;
                    }
                }
            }
        }
        private string _domain="";
        private string _userName="";
        [JsonProperty(PropertyName = "USER_TYPE")]
        public string UserType { get; set; }
        [JsonProperty(PropertyName = "DOMAIN")]
        public string Domain { get { return _domain; } set { _domain = value; } }
        [JsonProperty(PropertyName = "USER_NAME")]
        public string UserName { get { return _userName; } set { _userName = value; } }
        [JsonProperty(PropertyName = "ROLE_ID")]
        public string RoleId { get; set; }
        [JsonProperty(PropertyName = "IS_AUTH")]
        public int IsAuth { get; set; }

        public static UserRights CreateEmpty()
        {
            return new UserRights() { MatchName = "", RoleId = "", IsAuth = 0, UserType ="" };
        }
    }
}
