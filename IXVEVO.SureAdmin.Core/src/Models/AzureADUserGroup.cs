using System;
using Newtonsoft.Json;

namespace IXVEVO.SureAdmin.Core.Models
{
    /// <summary>
    /// Azure user group
    /// </summary>
    public class AzureADUserGroup
    {
        /// <summary>
        /// User group odata type
        /// </summary>
        [JsonProperty(PropertyName = "odatatype")]
        public string ODatatype { get; set; }

        /// <summary>
        /// Id
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Deleted date time
        /// </summary>
        [JsonProperty(PropertyName = "deletedDateTime")]
        public object DeletedDateTime { get; set; }

        /// <summary>
        /// Classification
        /// </summary>
        [JsonProperty(PropertyName = "classification")]
        public dynamic Classification { get; set; }

        /// <summary>
        /// Created date time
        /// </summary>
        [JsonProperty(PropertyName = "createdDateTime")]
        public DateTime CreatedDateTime { get; set; }

        /// <summary>
        /// List of creation options
        /// </summary>
        [JsonProperty(PropertyName = "creationOptions")]
        public string[] CreationOptions { get; set; }

        /// <summary>
        /// User group description
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// User group display name
        /// </summary>
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// GroupTypes
        /// </summary>
        [JsonProperty(PropertyName = "groupTypes")]
        public string[] GroupTypes { get; set; }

        /// <summary>
        /// User group mail address
        /// </summary>
        [JsonProperty(PropertyName = "mail")]
        public string Mail { get; set; }

        /// <summary>
        /// Mail enabled
        /// </summary>
        [JsonProperty(PropertyName = "mailEnabled")]
        public bool MailEnabled { get; set; }

        /// <summary>
        /// Mail Nick name
        /// </summary>
        [JsonProperty(PropertyName = "mailNickname")]
        public string MailNickname { get; set; }

        /// <summary>
        /// OnPremises last sync date time
        /// </summary>
        [JsonProperty(PropertyName = "onPremisesLastSyncDateTime")]
        public DateTime? OnPremisesLastSyncDateTime { get; set; }

        /// <summary>
        /// OnPremises security identifier
        /// </summary>
        [JsonProperty(PropertyName = "onPremisesSecurityIdentifier")]
        public string OnPremisesSecurityIdentifier { get; set; }

        /// <summary>
        /// OnPremises sync enabled
        /// </summary>
        [JsonProperty(PropertyName = "onPremisesSyncEnabled")]
        public bool? OnPremisesSyncEnabled { get; set; }

        /// <summary>
        /// Preferred data location
        /// </summary>
        [JsonProperty(PropertyName = "preferredDataLocation")]
        public object PreferredDataLocation { get; set; }

        /// <summary>
        /// Proxy addresses
        /// </summary>
        [JsonProperty(PropertyName = "proxyAddresses")]
        public string[] ProxyAddresses { get; set; }

        /// <summary>
        /// renewed date time
        /// </summary>
        [JsonProperty(PropertyName = "renewedDateTime")]
        public DateTime RenewedDateTime { get; set; }

        /// <summary>
        /// Resource behavior options
        /// </summary>
        [JsonProperty(PropertyName = "resourceBehaviorOptions")]
        public string[] ResourceBehaviorOptions { get; set; }

        /// <summary>
        /// Resource provisioning options
        /// </summary>
        [JsonProperty(PropertyName = "resourceProvisioningOptions")]
        public string[] ResourceProvisioningOptions { get; set; }

        /// <summary>
        /// Security enabled
        /// </summary>
        [JsonProperty(PropertyName = "securityEnabled")]
        public bool SecurityEnabled { get; set; }

        /// <summary>
        /// Visibility
        /// </summary>
        [JsonProperty(PropertyName = "visibility")]
        public string Visibility { get; set; }

        /// <summary>
        /// OnPremises Provisioning Errors
        /// </summary>
        [JsonProperty(PropertyName = "onPremisesProvisioningErrors")]
        public dynamic[] OnPremisesProvisioningErrors { get; set; }
    }
}
