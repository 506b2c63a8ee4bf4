/*
 * Manages software licences against an entitlement server, with local copies used when the server
 * cannot be reached. The constructor builds the OAuth settings and an `EntClient`. `Login` then
 * restores a stored authorisation or runs an interactive sign-in, and saves the result to a
 * per-user file. `HasAvailableLicence` first checks signed licence tokens cached on disk.
 * Otherwise it asks the server, saves each granted token for later offline use, and records any
 * failure in `licenceErrors`. Checkout, release and drop operations keep the cached files, the
 * static `loadedLicence` and the server's consumption state in step.
 */
namespace Galsavex.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.Win32;
    using Tenduke.Client.Config;
    using Tenduke.Client.EntApi;
    using Tenduke.Client.EntApi.Authz;
    using Tenduke.Client.Util;
    using Tenduke.EntitlementClient;

    public class Authorise
    {
        /// <summary>
        /// Registry key under the current user that holds the last login email (value "Login") and,
        /// through the registry helpers, "Authorization" plus `Version` blobs.
        /// </summary>
        private readonly string REGISTRY_KEY_STORED_AUTHORIZATION = "Software\\galsaVex\\Tenduke.EntitlementClient";
        /// <summary>
        /// Licence type whose tokens are cached in a separate automation file instead of the normal
        /// authorisation licence file.
        /// </summary>
        private readonly string AutomationLicenceName = "Automation";

        /// <summary>
        /// Machine-wide folder, shared by all users, that holds only the checked-out licence file.
        /// </summary>
        private static readonly string CommonAuthorisationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galsaVex\\Licensing");
        /// <summary>
        /// Per-user folder holding the stored authorisation and the per-version licence caches.
        /// </summary>
        private static readonly string AuthorisationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "galsaVex\\Licensing");
        private static readonly string licenseServer = ConfigurationManager.AppSettings["LicenseServer"];
        private static readonly RSA EntServerPublicKey = CryptoUtil.ReadRsaPublicKey(Properties.Settings.Default.SignerKey);
        private static readonly RSA DevServerPublicKey = CryptoUtil.ReadRsaPublicKey(Properties.Settings.Default.DevSignerKey);
        /// <summary>
        /// Tokens are checked against the development signing key only when `LicenseServer` equals
        /// a fixed staging address; every other value uses the production key.
        /// </summary>
        private static readonly RSA serverKey = licenseServer == "https://staging-licence-server.example" ? DevServerPublicKey : EntServerPublicKey;

        /// <summary>
        /// One message per licence type. Callers remove an existing key before calling `Add`,
        /// because `Dictionary.Add` throws on a duplicate key.
        /// </summary>
        private Dictionary<string, string> licenceErrors = new Dictionary<string, string>();

        /// <summary>
        /// Static, so every instance shares the last licence token accepted from disk or from the
        /// server. `RemainingTime`, `ExpiryTime` and `DropAuthorisation` read it.
        /// </summary>
        private static AuthorizationDecision loadedLicence;
        private int maximumCheckoutDays = 180;
        private const int defaultCheckoutDays = 10;
        /// <summary>
        /// Static lock that serialises reading the cached licence files in `HasAvailableLicence`
        /// across instances and threads.
        /// </summary>
        private static readonly object licenceFileLock = new object();

        public Authorise()
        {
            // PKCE is enabled exactly when no client secret is configured. The selected public key
            // is passed as `SignerKey`.
            OAuthConfig = new AuthorizationCodeGrantConfig
            {
                AuthzUri = licenseServer + Properties.Settings.Default.AuthzUri,
                TokenUri = licenseServer + Properties.Settings.Default.TokenUri,
                UserInfoUri = licenseServer + Properties.Settings.Default.UserInfoUri,
                ClientID = ConfigurationManager.AppSettings["LicenseServerId"],
                ClientSecret = Properties.Settings.Default.ClientSecret,
                RedirectUri = Properties.Settings.Default.RedirectUri,
                Scope = Properties.Settings.Default.Scope,
                SignerKey = serverKey,
                ShowRememberMe = Properties.Settings.Default.ShowRememberMe,
                UsePkce = string.IsNullOrEmpty(Properties.Settings.Default.ClientSecret),
                AllowInsecureCerts = Properties.Settings.Default.AllowInsecureCerts
            };

            // `TryParse` writes 0 on failure, so a missing, unparsable, 0 or 1 setting all fall
            // back to 180 days.
            if (!int.TryParse(ConfigurationManager.AppSettings["LicenseMaximumCheckout"], out maximumCheckoutDays) || maximumCheckoutDays <= 1)
            {
                maximumCheckoutDays = 180;
            }

            // Ensure OAuth2 compatibility with TLS 1.1 and 1.2, https://github.com/IdentityModel/IdentityModel/issues/123
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            // Runs before the `EntClient` is created, so the embedded browser used for interactive
            // sign-in is set up first.
            InitialiseBrowser();

            EntClient = new EntClient()
            {
                OAuthConfig = OAuthConfig
            };

            // Both folders are created up front, so later `File.Create` calls into them do not
            // fail on a missing directory.
            if (!Directory.Exists(AuthorisationFolder))
            {
                Directory.CreateDirectory(AuthorisationFolder);
            }

            if (!Directory.Exists(CommonAuthorisationFolder))
            {
                Directory.CreateDirectory(CommonAuthorisationFolder);
            }
        }

        /// <summary>
        /// Appended to file and registry value names, which keeps each product version's
        /// authorisation separate. Null adds nothing, giving names such as "Licence.dat".
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Filled by `DecodeLoggedUser` after sign-in, and embedded in `GenerateLicenceRequest`.
        /// </summary>
        public string LoggedUser { get; set; }

        public string UserLicenceId { get; private set; }

        public string UserEmail { get; private set; }

        public string AvailableLicenceType { get; private set; }

        public string LicencingUser
        {
            set
            {
                EntClient.UserName = value;
            }
        }

        public string LicensingPassword
        {
            set
            {
                EntClient.Password = value;
            }
        }

        /// <summary>
        /// True only when both credentials have been set through the two write-only properties.
        /// </summary>
        public bool IsLicenceUserSet
        {
            get
            {
                return !string.IsNullOrEmpty(EntClient.UserName) && !string.IsNullOrEmpty(EntClient.Password);
            }
        }

        public string ComputerId
        {
            get
            {
                return EntClient.ComputerId;
            }
        }

        /// <summary>
        /// Set to false each time `HasAvailableLicence` reaches the server. While true,
        /// `ReleaseLicence` reports success without any server call.
        /// </summary>
        public bool UsingStoredLicence { get; private set; }

        protected Tenduke.EntitlementClient.EntClient EntClient { get; set; }

        /// <summary>
        /// Joins every recorded error as "type : message" plus a newline. For example, one expired
        /// Design licence gives "Design : The licence has expired\n". It returns an empty string
        /// when nothing is recorded.
        /// </summary>
        public string LicenceError
        {
            get
            {
                string s = string.Empty;
                foreach (var licenceError in licenceErrors)
                {
                    s = s + licenceError.Key + " : " + licenceError.Value + "\n";
                }

                return s;
            }
        }

        /// <summary>
        /// Assigned once in the constructor and reused by `RefreshAccess` to build its refresh
        /// grant.
        /// </summary>
        public readonly AuthorizationCodeGrantConfig OAuthConfig;

        public static void InitialiseBrowser()
        {
            Tenduke.EntitlementClient.EntClient.Initialize();
        }

        public static void ShutdownBrowser()
        {
            Tenduke.EntitlementClient.EntClient.Shutdown();
        }

        /// <summary>
        /// Returns whether the client holds an authorisation after trying stored and/or interactive
        /// sign-in, depending on the two flags.
        /// </summary>
        public bool Login(bool storedOnly, bool ignoreStored)
        {
            EnsureAuthorization(storedOnly, ignoreStored);
            return EntClient.IsAuthorized();
        }

        public void RefreshAccess()
        {
            // Copies the current token into a fresh grant, refreshes it, copies it back and
            // persists it. It does nothing when not authorised.
            if (EntClient.IsAuthorized())
            {
                AuthorizationCodeGrant oAuth2 = new AuthorizationCodeGrant() { OAuthConfig = OAuthConfig };
                oAuth2.AccessTokenResponse = EntClient.Authorization.AccessTokenResponse;
                oAuth2.RefreshAuthorization();
                EntClient.Authorization.AccessTokenResponse = oAuth2.AccessTokenResponse;
                StoreAuthorization();
            }
        }

        public bool IsLicenceValid(string licenceId)
        {
            // Checks only the expiry claim of the shared `loadedLicence`; `exp` is Unix seconds
            // compared against UTC now.
            if (loadedLicence != null && loadedLicence["exp"] != null)
            {
                if (DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(loadedLicence["exp"])).UtcDateTime > DateTime.UtcNow)
                {
                    return true;
                }
            }

            return false;
        }

        public int RemainingTime(string licenceId)
        {
            // Answers only when the loaded token's `jti` matches the id. For example, an `exp` 90
            // seconds ahead returns 90; a past or mismatched token gives 0.
            if (loadedLicence != null && loadedLicence["jti"].ToString() == licenceId && loadedLicence["exp"] != null)
            {
                var time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(loadedLicence["exp"])).UtcDateTime;
                if (time > DateTime.UtcNow)
                {
                    return (int)((time - DateTime.UtcNow).TotalSeconds);
                }
            }

            return 0;
        }

        public DateTime? ExpiryTime(string licenceId)
        {
            if (loadedLicence != null && loadedLicence["jti"].ToString() == licenceId && loadedLicence["exp"] != null)
            {
                var time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(loadedLicence["exp"])).UtcDateTime;
                // Converted to local time for display, unlike the UTC comparisons elsewhere.
                return time.ToLocalTime();
            }

            return null;
        }

        public bool IsCheckedOut(string licenceId)
        {
            // An unreadable file, a bad token or a missing `jti` are all reported as not checked
            // out.
            try
            {
                var license = this.ReadLicenceFile(this.CheckedOutLicenceFileName);
                if (license != null)
                {
                    return licenceId == license["jti"].ToString();
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns the token's consumption id (`jti`) when a licence is usable, otherwise null. A
        /// checked-out licence wins. A cached per-version file is read only when offline or after a
        /// connection failure, and otherwise the server is asked. With `checkedOutOnly`, only the
        /// checked-out file is consulted.
        /// </summary>
        public string HasAvailableLicence(string licenceType, bool consume, Version version, bool checkedOutOnly)
        {
            bool connectionFailed = false;

            // Going to loop if a web call fails to connect.
            bool repeat = true;
            // Runs at most twice: the second pass happens only after the first connection failure,
            // and then reads the cached files offline.
            while (repeat)
            {
                repeat = false;
                lock (licenceFileLock)
                {
                    var license = this.ReadLicenceFile(CheckedOutLicenceFileName);
                    // While authorised and connected, the cached file is skipped here so the
                    // server decides; it is used only as an offline fallback.
                    if (license == null && !checkedOutOnly && (!EntClient.IsAuthorized() || connectionFailed))
                    {
                        license = this.ReadLicenceFile(licenceType == AutomationLicenceName ? AutomationLicenceFileName : AuthorisationLicenceFileName);
                    }

                    if (license != null)
                    {
                        try
                        {
                            string availableLicenceType = licenceType != "any" ? licenceType : string.Empty;
                            object licence = licenceType != "any" ? license[licenceType] : null;
                            // "any" takes the first type the token grants, trying Design, then
                            // Analyse, then Contribute; with none, the type stays "Contribute" for
                            // the error entry.
                            if (licence == null && licenceType == "any")
                            {
                                availableLicenceType = "Design";
                                licence = license[availableLicenceType];
                                if (licence == null)
                                {
                                    availableLicenceType = "Analyse";
                                    licence = license[availableLicenceType];
                                }

                                if (licence == null)
                                {
                                    availableLicenceType = "Contribute";
                                    licence = license[availableLicenceType];
                                }
                            }

                            // Quotes are trimmed from the hardware claim so that a value stored as
                            // a JSON string compares equal to the raw `ComputerId`.
                            string id = license["hw"].ToString().Trim(new[] { '\"' });
                            var expires = license["exp"];
                            if (licence != null && id != null && expires != null && id == ComputerId)
                            {
                                if (DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(expires)).UtcDateTime > DateTime.UtcNow)
                                {
                                    string consumptionId = license["jti"].ToString();
                                    loadedLicence = license;
                                    AvailableLicenceType = availableLicenceType;
                                    return consumptionId;
                                }
                                else
                                {
                                    // Records the expiry and then releases any checked-out
                                    // licence, which also deletes its file once the server
                                    // confirms.
                                    licenceErrors[availableLicenceType] = "The licence has expired";
                                    this.ReleaseCheckedOutLicence();
                                }
                            }
                            else
                            {
                                if (licenceErrors.ContainsKey(availableLicenceType))
                                {
                                    licenceErrors.Remove(availableLicenceType);
                                }

                                // The computer mismatch overrides every other message. If the
                                // computer matches and no other reason applies, the only remaining
                                // failure is expiry.
                                string error = licence == null ? "The licence is not available" : (id == null ? "The licence doesn't contain the computer id" : string.Empty);
                                if (id != ComputerId)
                                {
                                    error = "The licence file is for a different computer";
                                }
                                else if (string.IsNullOrEmpty(error))
                                {
                                    error = "The licence has expired";
                                }

                                licenceErrors.Add(availableLicenceType, error);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (checkedOutOnly)
                {
                    return null;
                }

                if (EntClient.IsAuthorized())
                {
                    UsingStoredLicence = false;
                    try
                    {
                        // `.Result` blocks until the server answers, and a failure arrives wrapped
                        // in an `AggregateException`, which the catch below flattens.
                        var responseObject = this.CheckOrConsume(licenceType, consume, version).Result;
                        if (responseObject != null)
                        {
                            var grantedLicence = responseObject[licenceType];
                            // The grant is compared as text, so only a value printing as "True"
                            // counts as granted.
                            if (grantedLicence != null && grantedLicence.ToString() == "True")
                            {
                                string consumptionId = responseObject["jti"].ToString();
                                loadedLicence = responseObject;
                                AvailableLicenceType = licenceType;
                                // The raw token is cached so a later offline call can accept it
                                // without the server.
                                this.SaveLicenceFile(responseObject, licenceType == AutomationLicenceName ? AutomationLicenceFileName : AuthorisationLicenceFileName);
                                return consumptionId;
                            }
                            else
                            {
                                string levelName = $"{licenceType}_errorTechnical";
                                // Prefers the technical error for the type and falls back to the
                                // user message; the literal text "null" is treated as absent.
                                string errMsg = (string)responseObject[levelName];
                                if (errMsg == null || errMsg == "null")
                                {
                                    levelName = $"{licenceType}_errorMessage";
                                    errMsg = (string)responseObject[levelName];
                                }

                                if (errMsg != null && errMsg != "null")
                                {
                                    if (licenceErrors.ContainsKey(licenceType))
                                    {
                                        licenceErrors.Remove(licenceType);
                                    }

                                    licenceErrors.Add(licenceType, errMsg);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (licenceErrors.ContainsKey(licenceType))
                        {
                            licenceErrors.Remove(licenceType);
                        }

                        string msg = GetExceptionMessage(e);
                        licenceErrors.Add(licenceType, msg);

                        // The message chain includes inner exceptions, so a send failure wrapped
                        // by `.Result` still matches; `connectionFailed` limits the retry to one.
                        if (!connectionFailed &&
                            msg.Contains("error occurred while sending the request"))
                        {
                            connectionFailed = true;
                            repeat = true;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the id of a successfully requested licence, or an empty string if the request failed.
        /// </summary>
        public string RequestLicence(string licenceType, bool consume, Version version)
        {
            string consumptionId = this.HasAvailableLicence(licenceType, consume, version, false);
            if (!string.IsNullOrEmpty(consumptionId))
            {
                return consumptionId;
            }

            return string.Empty;
        }

        /// <summary>
        /// May start an interactive `Login` to reach the server. The local file is deleted only
        /// after the server confirms the release, so a failed release leaves it in place.
        /// </summary>
        public bool ReleaseCheckedOutLicence()
        {
            var license = this.ReadLicenceFile(CheckedOutLicenceFileName);
            if (license != null)
            {
                if (!EntClient.IsAuthorized())
                {
                    Login(false, false);
                }

                if (EntClient.IsAuthorized())
                {
                    string consumptionId = license["jti"].ToString();
                    if (this.ReleaseLicence(consumptionId))
                    {
                        DeleteLicenceFile(CheckedOutLicenceFileName);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the cached authorisation licence with caller-supplied text. It returns true
        /// without validating it; `ReadLicenceFile` later yields null unless the text decodes as a
        /// token for the server key.
        /// </summary>
        public bool InstallLicence(string licensedata)
        {
            this.DeleteLicenceFile(AuthorisationLicenceFileName);
            var fs = File.CreateText(AuthorisationLicenceFileName);
            fs.Write(licensedata);
            fs.Close();
            return true;
        }

        public string CheckoutLicence(string licenceType, int days, Version version)
        {
            if (EntClient.IsAuthorized())
            {
                // Any earlier checkout is released first, because only one checked-out file exists
                // per machine.
                this.ReleaseCheckedOutLicence();

                // Default duration 10 days.
                long duration = (days > 0 && days <= maximumCheckoutDays ? days : defaultCheckoutDays) * 24L * 60L * 60L * 1000L;
                var responseObject = this.CheckOrConsume(licenceType, true, version, ConsumptionMode.UntilReleased, duration).Result;
                if (responseObject != null)
                {
                    var grantedLicence = responseObject[licenceType];
                    if (grantedLicence != null && grantedLicence.ToString() == "True")
                    {
                        // Saved to the machine-wide folder, so the checkout is visible to every
                        // user and every `Version`.
                        this.SaveLicenceFile(responseObject, CheckedOutLicenceFileName);
                        return responseObject["jti"].ToString();
                    }
                }
            }

            return string.Empty;
        }

        public bool ReleaseLicence(string consumptionId)
        {
            if (EntClient.IsAuthorized())
            {
                if (UsingStoredLicence)
                {
                    return true;
                }

                // Cleared before the call, so the shared token is dropped even if the server
                // refuses the release.
                loadedLicence = null;
                var responseObject = this.ReleaseLicenceAsync(consumptionId).Result;
                if (responseObject != null)
                {
                    // The release result is keyed by the consumption id itself, and again only the
                    // text "True" counts.
                    var released = responseObject[consumptionId];
                    if (released != null && released.ToString() == "True")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes the stored authorisation before releasing, so the next `Login` cannot silently
        /// restore it. It also clears the in-memory authorisation, the cached licence and the
        /// sign-in cookies for the listed domain.
        /// </summary>
        public void DropAuthorisation()
        {
            this.DeleteLicenceFile(AuthorisationFileName);

            // Release the floating licence
            if (loadedLicence != null)
            {
                ReleaseLicence(loadedLicence["jti"].ToString());
            }

            EntClient.Authorization = null;
            DeleteLicenceFile(AuthorisationLicenceFileName);
            EntClient.DeleteCookies(".login.microsoftonline.com");
        }

        public string GenerateLicenceRequest()
        {
            // Doubled braces are literal in the format, and the computer id is wrapped in escaped
            // quotes. For example, id ABC gives
            // {"identifier":"\"ABC\"","users":[{"id":"…","email":"…"}]}.
            var result = string.Format(CultureInfo.InvariantCulture, "{{\"identifier\":\"\\\"{0}\\\"\",\"users\":[{{\"id\":\"{1}\",\"email\":\"{2}\"}}]}}", ComputerId, LoggedUser, UserEmail);
            return result;
        }

        private async Task<AuthorizationDecision> CheckOrConsume(string licenceType, bool request = false, Version version = null, ConsumptionMode mode = ConsumptionMode.Immediate, long? duration = null)
        {
            // Immediate consumption with no duration is the default; `CheckoutLicence` passes
            // `UntilReleased` and a millisecond duration instead.
            return await EntClient.AuthzApi.CheckOrConsumeAsync(licenceType, request, ResponseType.JWT, version, mode, duration);
        }

        private async Task<AuthorizationDecision> ReleaseLicenceAsync(string consumptionId)
        {
            return await EntClient.AuthzApi.ReleaseLicenseAsync(consumptionId, ResponseType.JWT);
        }

        private void EnsureAuthorization(bool storedOnly, bool ignoreStored)
        {
            // Interactive sign-in runs when forced, or when no stored authorisation was loaded and
            // stored-only mode is off. When forced, the stored one is never read.
            if (ignoreStored || (!this.UseStoredAuthorization() && !storedOnly))
            {
                var p = string.Empty;
                using (var rk = Registry.CurrentUser.OpenSubKey(this.REGISTRY_KEY_STORED_AUTHORIZATION))
                {
                    // The last login email saved by `DecodeLoggedUser` is passed to the client as
                    // `PreviousUserLogin`.
                    p = rk == null ? null : rk.GetValue("Login") as string;
                }

                EntClient.PreviousUserLogin = p;
                EntClient.AuthorizeSync(ignoreStored);
                if (EntClient.IsAuthorized())
                {
                    this.DecodeLoggedUser();
                    // Persists the new authorisation so a later `Login` can restore it without a
                    // browser.
                    this.StoreAuthorization();
                }
            }
        }

        /// <summary>
        /// Returns true whenever a stored blob was read and handed to the client, even if that blob
        /// does not leave the client authorised. It returns false only when no file could be read.
        /// </summary>
        private bool UseStoredAuthorization()
        {
            bool authOK = false;
            var authInfo = this.ReadAuthorization();
            if (authInfo != null)
            {
                EntClient.AuthorizationSerializer.WriteAuthorization(authInfo);
                authOK = EntClient.IsAuthorized();
                if (authOK)
                {
                    if (EntClient.Authorization != null && EntClient.Authorization.AccessTokenResponse != null)
                    {
                        // The subject claim of the ID token becomes `UserLicenceId`; name and
                        // email are not refreshed on this path.
                        UserLicenceId = (string)EntClient.Authorization.AccessTokenResponse.IDToken["sub"];
                    }
                }

                return true;
            }

            return authOK;
        }

        private byte[] ReadAuthorizationInfoFromRegistry()
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(this.REGISTRY_KEY_STORED_AUTHORIZATION))
            {
                // Value name is "Authorization" followed by `Version`; it returns null when the
                // key is absent or the value is not binary.
                return rk == null ? null : rk.GetValue("Authorization" + Version) as byte[];
            }
        }

        private byte[] ReadAuthorization()
        {
            byte[] storedInfo = null;
            try
            {
                if (File.Exists(AuthorisationFileName))
                {
                    // Open the stream and read it back.
                    var fs = File.Open(AuthorisationFileName, FileMode.Open, FileAccess.Read);
                    storedInfo = new byte[fs.Length];
                    // A single `Read` fills the buffer sized to the file length; any I/O exception
                    // yields null.
                    fs.Read(storedInfo, 0, storedInfo.Length);
                    fs.Close();
                    return storedInfo;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        private void StoreAuthorization()
        {
            // Serialises the client's current authorisation and writes it to the per-user
            // authorisation file.
            this.StoreAuthorization(EntClient.AuthorizationSerializer.ReadAuthorization());
        }

        private void StoreAuthorizationInfoToRegistry(byte[] authorizationInfo)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(this.REGISTRY_KEY_STORED_AUTHORIZATION))
            {
                // Creates the key if needed and stores the blob under the same version-suffixed
                // name read by `ReadAuthorizationInfoFromRegistry`.
                rk.SetValue("Authorization" + Version, authorizationInfo);
            }
        }

        private void StoreAuthorization(byte[] authorizationInfo)
        {
            // The old file is removed first. A failed write is swallowed, leaving no stored
            // authorisation rather than a stale one.
            this.DeleteLicenceFile(AuthorisationFileName);

            try
            {
                var fs = File.Create(AuthorisationFileName);

                // Write the data to the file.
                fs.Write(authorizationInfo, 0, authorizationInfo.Length);
                fs.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For example, `Version` "2" gives "Licence2.dat" in the per-user folder.
        /// </summary>
        private string AuthorisationLicenceFileName
        {
            get
            {
                return Path.Combine(AuthorisationFolder, "Licence" + Version + ".dat");
            }
        }

        private string AutomationLicenceFileName
        {
            get
            {
                return Path.Combine(AuthorisationFolder, "AutomationLicence" + Version + ".dat");
            }
        }

        /// <summary>
        /// Has no version suffix and lives in the machine-wide folder, unlike the other three
        /// files.
        /// </summary>
        private string CheckedOutLicenceFileName
        {
            get
            {
                return Path.Combine(CommonAuthorisationFolder, "CheckedOutLicence.dat");
            }
        }

        private string AuthorisationFileName
        {
            get
            {
                return Path.Combine(AuthorisationFolder, "Authorisation" + Version + ".dat");
            }
        }

        private void SaveLicenceFile(AuthorizationDecision r, string filePath)
        {
            this.DeleteLicenceFile(filePath);

            var fstream = File.CreateText(filePath);
            // Writes the raw token text, which is exactly what `ReadLicenceFile` parses back.
            fstream.Write(r.RawResponse);
            fstream.Close();
        }

        private AuthorizationDecision ReadLicenceFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    var file = File.OpenText(filePath);
                    string jwt = file.ReadToEnd();
                    file.Close();
                    // Parsed with the selected server key. Any failure, including a missing or
                    // unparsable file, returns null, which callers treat as "no licence".
                    return AuthorizationDecision.FromJwt(jwt, serverKey);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Missing files and delete errors are both ignored, so callers can always call this before
        /// recreating a file.
        /// </summary>
        private void DeleteLicenceFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads name, subject and email claims from the ID token and remembers the email in the
        /// registry for the next sign-in hint.
        /// </summary>
        private void DecodeLoggedUser()
        {
            if (EntClient.Authorization == null || EntClient.Authorization.AccessTokenResponse == null)
            {
                return;
            }

            LoggedUser = (string)EntClient.Authorization.AccessTokenResponse.IDToken["name"];
            UserLicenceId = (string)EntClient.Authorization.AccessTokenResponse.IDToken["sub"];
            UserEmail = (string)EntClient.Authorization.AccessTokenResponse.IDToken["email"];
            if (!string.IsNullOrEmpty(UserEmail))
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(this.REGISTRY_KEY_STORED_AUTHORIZATION))
                {
                    rk.SetValue("Login", UserEmail);
                }
            }

            // Without a name claim, the name is built from the given and family names. For
            // example, X and Y give "X Y", only Y gives "Y", and neither gives "anonymous".
            if (string.IsNullOrEmpty(LoggedUser))
            {
                string givenName = (string)EntClient.Authorization.AccessTokenResponse.IDToken["given_name"];
                string familyName = (string)EntClient.Authorization.AccessTokenResponse.IDToken["family_name"];
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(givenName))
                {
                    sb.Append(givenName);
                }

                if (!string.IsNullOrEmpty(familyName))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(' ');
                    }

                    sb.Append(familyName);
                }

                LoggedUser = sb.Length == 0 ? null : sb.ToString();
            }

            LoggedUser = LoggedUser ?? "anonymous";
        }

        /// <summary>
        /// Joins the message chain with CRLF, outermost first. For example, a wrapper around a
        /// failed send yields "outer message\r\ninner message".
        /// </summary>
        private static string GetExceptionMessage(Exception ex)
        {
            var message = ex.Message;
            if (ex.InnerException != null)
            {
                return message + "\r\n" + GetExceptionMessage(ex.InnerException);
            }

            return message;
        }
    }
}
