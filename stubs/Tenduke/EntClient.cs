// Stand-in for the entitlement client: no browser and no sign-in server can be had here, so
// sign-in never succeeds and every licence request goes to the refusing AuthzApi.
using System.Security.Cryptography;
using System.Text;
using Tenduke.Client.Config;
using Tenduke.Client.EntApi.Authz;

namespace Tenduke.EntitlementClient
{
    public class EntClient
    {
        public static void Initialize()
        {
        }

        public static void Shutdown()
        {
        }

        public AuthorizationCodeGrantConfig OAuthConfig { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string PreviousUserLogin { get; set; }
        public Authorization Authorization { get; set; }
        public AuthzApi AuthzApi { get; } = new AuthzApi();
        public AuthorizationSerializer AuthorizationSerializer { get; }

        public EntClient()
        {
            AuthorizationSerializer = new AuthorizationSerializer(this);
        }

        /// <summary>
        /// This machine's id: a hash of its name.
        /// </summary>
        public string ComputerId
        {
            get
            {
                using (var sha = SHA256.Create())
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").Substring(0, 32);
            }
        }

        public bool IsAuthorized() => Authorization != null;

        /// <summary>
        /// The sign-in server cannot be reached, so no authorization results.
        /// </summary>
        public void AuthorizeSync(bool forceInitialize)
        {
        }

        public void DeleteCookies(string domain)
        {
        }
    }

    /// <summary>
    /// Stored sign-ins are never accepted, as the sign-in server that issued them cannot vouch
    /// for them.
    /// </summary>
    public class AuthorizationSerializer
    {
        readonly EntClient client;

        internal AuthorizationSerializer(EntClient client)
        {
            this.client = client;
        }

        public byte[] ReadAuthorization() => new byte[0];

        public void WriteAuthorization(byte[] stored)
        {
            client.Authorization = null;
        }
    }
}
