/*
 * Fixed Microsoft Graph v1.0 and identity platform endpoints, plus the standard claim type URIs
 * for reading role and scope claims.
 */
namespace IXVEVO.SureAdmin.Core
{
    public static class Constants
    {
        public const string MicrosoftGraphAPIEndPoint = "https://graph.microsoft.com/v1.0";
        /// <summary>
        /// The "common" authority serves OpenID metadata for any tenant, not one specific tenant.
        /// </summary>
        public const string MicrosoftOpenIdConfigurationEndPoint = "https://login.microsoftonline.com/common/v2.0/.well-known/openid-configuration";
        public const string MicrosoftIdentityRolesClaim = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
        public const string MicrosoftIdentityScopeClaim = "http://schemas.microsoft.com/identity/claims/scope";
    }
}
