/*
 * Checks the licensing class from outside, each test on a new instance. With no sign-in, requests
 * come back empty and nothing is valid. A JWT-shaped token signed with a freshly generated RSA key
 * installs but grants and reports nothing. A licence request serialises this computer's id and the
 * logged user.
 */
using System.Security.Cryptography;
using System.Text;
using Galsavex.Licensing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// The "N" format adds the GUID as 32 hex digits with no dashes, so no two instances in a
        /// run share a Version.
        /// </summary>
        static Authorise NewAuthorise() => new Authorise { Version = "test" + Guid.NewGuid().ToString("N") };

        /// <summary>
        /// Produces unpadded base64url as JWT segments use. For example, bytes {0xFB, 0xFF} give
        /// "+/8=" in base64 and "-_8" here.
        /// </summary>
        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        [Fact]
        public void RequestWithoutSignInGetsNoLicence()
        {
            var auth = NewAuthorise();
            // Before any sign-in, the test expects an empty string from both the request and
            // checkout calls, and an empty error rather than a message.
            Assert.Equal(string.Empty, auth.RequestLicence("Design", false, new Version(1, 0)));
            Assert.Equal(string.Empty, auth.CheckoutLicence("Design", 5, new Version(1, 0)));
            Assert.Equal(string.Empty, auth.LicenceError);
            Assert.False(auth.IsLicenceValid("any-id"));
        }

        [Fact]
        public void InstalledLicenceNotSignedByTheServerIsRefused()
        {
            var auth = NewAuthorise();
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                string head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}"));
                long exp = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds();
                // Hardware and expiry (one day ahead) match this instance, so the test expects the
                // token to fail only on who signed it.
                string body = B64(Encoding.UTF8.GetBytes($"{{\"jti\":\"L1\",\"hw\":\"{auth.ComputerId}\",\"exp\":{exp},\"Design\":true}}"));
                // RS256 means PKCS#1 v1.5 over SHA-256 of the ASCII "header.body" text. Only the
                // throwaway key created above can verify this signature.
                string sig = B64(rsa.SignData(Encoding.ASCII.GetBytes(head + "." + body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                // Installing returns true here, yet the asserts after it expect no licence, no
                // checkout, zero remaining time and no expiry for "L1".
                Assert.True(auth.InstallLicence(head + "." + body + "." + sig));
            }
            Assert.Null(auth.HasAvailableLicence("Design", false, new Version(1, 0), false));
            Assert.False(auth.IsCheckedOut("L1"));
            Assert.Equal(0, auth.RemainingTime("L1"));
            Assert.Null(auth.ExpiryTime("L1"));
        }

        [Fact]
        public void LicenceRequestCarriesThisComputersId()
        {
            var auth = NewAuthorise();
            auth.LoggedUser = "Jo";
            var request = JObject.Parse(auth.GenerateLicenceRequest());
            Assert.False(string.IsNullOrEmpty(auth.ComputerId));
            // The expected value includes literal double quotes around the computer id inside the
            // JSON string.
            Assert.Equal("\"" + auth.ComputerId + "\"", (string)request["identifier"]);
            Assert.Equal("Jo", (string)request["users"][0]["id"]);
        }
    }
}
