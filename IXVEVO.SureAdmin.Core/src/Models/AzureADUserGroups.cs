using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXVEVO.SureAdmin.Core.Models
{
    /// <summary>
    /// The groups the user is a member of, as Graph's /me/memberOf returns them
    /// </summary>
    public class AzureADUserGroups
    {
        /// <summary>
        /// The groups
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public List<AzureADUserGroup> Groups { get; set; }
    }
}
