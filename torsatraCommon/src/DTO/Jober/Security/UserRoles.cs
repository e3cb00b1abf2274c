/*
 * Holds a role's id, name and description, and CreateEmpty gives all three as empty strings.
 */
using System;
using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.Security
{
    [Serializable]
    public class UserRoles
    {
        /// <summary>
        /// A string id, the same type that UserRights uses for ROLE_ID.
        /// </summary>
        [JsonProperty(PropertyName = "ROLE_ID")]
        public string RoleId { get; set; }
        [JsonProperty(PropertyName = "ROLE_NAME")]
        public string RoleName { get; set; }
        [JsonProperty(PropertyName = "DESCRIPTION")]
        public string Description { get; set; }

        public static UserRoles CreateEmpty()
        {
            return new UserRoles() { RoleId = "", RoleName = "", Description = "" };
        }
    }
}
