// Stand-in for the entitlement client's configuration and grant types. The entitlement client
// (sign-in and licence service) cannot be had here: sign-in never succeeds.
using System.Security.Cryptography;

namespace Tenduke.Client.Config
{
    public class AuthorizationCodeGrantConfig
    {
        public string AuthzUri { get; set; }
        public string TokenUri { get; set; }
        public string UserInfoUri { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string RedirectUri { get; set; }
        public string Scope { get; set; }
        public RSA SignerKey { get; set; }
        public bool ShowRememberMe { get; set; }
        public bool UsePkce { get; set; }
        public bool AllowInsecureCerts { get; set; }
    }

    public class AccessTokenResponse
    {
        public Newtonsoft.Json.Linq.JObject IDToken { get; set; } = new Newtonsoft.Json.Linq.JObject();
    }

    public class Authorization
    {
        public AccessTokenResponse AccessTokenResponse { get; set; }
    }

    /// <summary>
    /// Refreshing needs the sign-in server, which never grants: the token stays as it is.
    /// </summary>
    public class AuthorizationCodeGrant
    {
        public AuthorizationCodeGrantConfig OAuthConfig { get; set; }
        public AccessTokenResponse AccessTokenResponse { get; set; }

        public void RefreshAuthorization()
        {
        }
    }
}
