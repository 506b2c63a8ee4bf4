// Stand-in for the entitlement client's licence API. The licence server cannot be had here: it
// always refuses. Licence decisions read from files are verified for real (RS256 JWT).
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Tenduke.Client.EntApi
{
    public enum ResponseType { JWT }

    public enum ConsumptionMode { Immediate, UntilReleased }
}

namespace Tenduke.Client.EntApi.Authz
{
    using Tenduke.Client.EntApi;

    /// <summary>
    /// A licence decision: the claims of a JWT whose signature the server key verified.
    /// </summary>
    public class AuthorizationDecision
    {
        readonly JObject claims;

        public string RawResponse { get; }

        AuthorizationDecision(JObject claims, string raw)
        {
            this.claims = claims;
            RawResponse = raw;
        }

        /// <summary>
        /// A claim's value, or null when the decision does not hold it.
        /// </summary>
        public object this[string name] => claims[name] is JValue v ? v.Value : claims[name];

        /// <summary>
        /// Throws unless the JWT is signed with RS256 by the key's private half.
        /// </summary>
        public static AuthorizationDecision FromJwt(string jwt, RSA key)
        {
            string[] parts = jwt.Trim().Split('.');
            if (parts.Length != 3)
                throw new FormatException("Not a JWT");
            var header = JObject.Parse(Encoding.UTF8.GetString(Base64Url(parts[0])));
            if ((string)header["alg"] != "RS256")
                throw new CryptographicException("Unsupported signature algorithm");
            byte[] signed = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
            if (!key.VerifyData(signed, Base64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                throw new CryptographicException("The licence signature does not verify");
            return new AuthorizationDecision(JObject.Parse(Encoding.UTF8.GetString(Base64Url(parts[1]))), jwt.Trim());
        }

        internal static AuthorizationDecision Refusal(JObject claims) => new AuthorizationDecision(claims, claims.ToString());

        static byte[] Base64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }

    /// <summary>
    /// The licence server's API: every request is refused.
    /// </summary>
    public class AuthzApi
    {
        public Task<AuthorizationDecision> CheckOrConsumeAsync(string licenceType, bool consume, ResponseType responseType, Version version, ConsumptionMode mode, long? duration)
        {
            return Task.FromResult(AuthorizationDecision.Refusal(new JObject
            {
                [licenceType] = false,
                [licenceType + "_errorMessage"] = "The licence server refused the request"
            }));
        }

        public Task<AuthorizationDecision> ReleaseLicenseAsync(string consumptionId, ResponseType responseType)
        {
            return Task.FromResult(AuthorizationDecision.Refusal(new JObject { [consumptionId] = false }));
        }
    }
}
