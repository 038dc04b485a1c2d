/*
 * Handles sign-in against an Azure AD B2C tenant through MSAL for a desktop client, with each
 * environment's settings stored as AES-encrypted JSON in the application settings. SignInAsync and
 * IsSignInAsync first rebuild the static MSAL public client from the decrypted settings for the
 * chosen environment. GetAuthorizedUser and SignOutAsync reuse whatever client the last of those
 * calls built, so one of them must run first. Tokens persist between runs in a file cache that
 * TokenCacheHelper reloads before and saves after MSAL cache access, protected with Windows DPAPI
 * for the current user. MSAL and network failures are mapped to NetworkUnavailableException,
 * AuthenticationFailedException or a plain Exception carrying the original message.
 */
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using System.Security;
using Calvoro.CB.SDT.Utils;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace LCICommunicationInterface.Authorization
{

    /// <summary>
    /// Symmetric AES-CBC helper; both methods share one key and the Base64 layout [4-byte IV
    /// length][IV][ciphertext], so the output of EncryptString is exactly the input DecryptString
    /// expects.
    /// </summary>
    public class EncryptingService
    {
        /// <summary>
        /// Its UTF-8 bytes are the AES key in both methods, so its byte length sets the key size,
        /// and changing it makes every existing ciphertext, including the settings strings read by
        /// GetUserCheckConfiguration, undecryptable.
        /// </summary>
        private const string key = "REPLACE_WITH_KEY"; // 16-byte key for AES-128
        /// <summary>
        /// Aes.Create supplies a fresh random IV on each call, so encrypting the same text twice
        /// gives different output; the IV travels in the result so decryption can recover it.
        /// </summary>
        public static string EncryptString(string plainText)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // Write the IV first (not encrypted)
                    msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, 4);
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                    // Write the encrypted data
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                    }

                    // ToArray runs after the CryptoStream is disposed, which flushes the final
                    // PKCS7-padded block into msEncrypt; MemoryStream.ToArray still works on the
                    // closed stream.
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses EncryptString: Base64-decode, read the IV prefix, then decrypt the remaining
        /// bytes as text; a wrong key or altered data can make the padding check throw
        /// CryptographicException.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;

                // Read the IV length from the first 4 bytes, then the IV that follows it
                int ivLength = BitConverter.ToInt32(buffer, 0);
                aesAlg.IV = buffer.Skip(4).Take(ivLength).ToArray();

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // The ciphertext starts after the 4-byte length and the IV; with a 16-byte IV it
                // begins at offset 20.
                using (MemoryStream msDecrypt = new MemoryStream(buffer, 4 + ivLength, buffer.Length - (4 + ivLength)))
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
        }
    }

    /// <summary>
    /// Holds one MSAL client, its settings and its cache helper at a time in static fields; each
    /// InitWithEnvironment call replaces them.
    /// </summary>
    public static class OneConnectAuthorizationService
    {
        private static IPublicClientApplication _application;
        private static OneConnectCommunicationSettings _settings;
        private static TokenCacheHelper _tokenCache;

        static OneConnectAuthorizationService()
        {
        }

        /// <summary>
        /// Decrypts the environment's JSON settings, builds a B2C public client with the localhost
        /// redirect URI, and attaches the file-backed token cache. Errors are logged and not
        /// rethrown, so fields assigned before a failure hold new values while the rest keep their
        /// earlier ones (null on the first call).
        /// </summary>
        private static void InitWithEnvironment(string environment)
        {
            try
            {
                _settings = JsonSerializer.Deserialize<OneConnectCommunicationSettings>(GetUserCheckConfiguration(environment));
                _application = PublicClientApplicationBuilder
                    .Create(_settings.ClientId)
                    .WithB2CAuthority(_settings.AuthoritySignUpSignIn)
                    .WithRedirectUri(_settings.RedirectUri)
                    .Build();
                // Hooking the cache here makes the account and token lookups below load the file
                // written by earlier runs.
                _tokenCache = new TokenCacheHelper(_application.UserTokenCache);
            }
            catch (Exception e)
            {
                SDTLoggerBase.Error("OneConnectAuthorizationService: InitWithEnvironment '" + environment + "', tokenCache = " + _application?.UserTokenCache?.ToString(), e);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Dev" and "Test" select their own settings, while
        /// null, empty and any other value, such as "dev", fall back to Prod.
        /// </summary>
        private static string GetUserCheckConfiguration(string environment)
        {
            if (!string.IsNullOrEmpty(environment))
            {
                switch (environment)
                {
                    case "Dev":
                        return EncryptingService.DecryptString(Properties.Settings.Default.DevUserCheckConfiguration);
                    case "Test":
                        return EncryptingService.DecryptString(Properties.Settings.Default.TestUserCheckConfiguration);
                    case "Prod":
                        return EncryptingService.DecryptString(Properties.Settings.Default.ProdUserCheckConfiguration);
                    default:
                        return EncryptingService.DecryptString(Properties.Settings.Default.ProdUserCheckConfiguration);
                }
            }
            else
            {
                return EncryptingService.DecryptString(Properties.Settings.Default.ProdUserCheckConfiguration);
            }
        }

        /// <summary>
        /// Returns the ID token, not an access token: silently from the cache when any account is
        /// cached (the first account wins), otherwise through an interactive login.
        /// </summary>
        public static async Task<string> SignInAsync(string oneConnectEnvironment)
        {
            InitWithEnvironment(oneConnectEnvironment);
            AuthenticationResult result = null;

            try
            {
                var accounts = await _application.GetAccountsAsync();
                if (accounts.Any())
                {
                    result = await _application.AcquireTokenSilent(_settings.ApiScopes, accounts.FirstOrDefault())
                                               .ExecuteAsync();
                }
                else
                {
                    // Passing true makes MSAL validate the authority, and Prompt.ForceLogin asks
                    // for credentials even if a browser session already exists.
                    result = await _application.AcquireTokenInteractive(_settings.ApiScopes)
                                               .WithAuthority(_settings.AuthoritySignUpSignIn, true)
                                               .WithPrompt(Prompt.ForceLogin)
                                               .ExecuteAsync();
                }

                return result.IdToken;
            }
            catch (MsalUiRequiredException)
            {
                // Silent acquisition needed user interaction, for example because the cached
                // refresh token expired, so it falls back to the same forced interactive login.
                try
                {
                    result = await _application.AcquireTokenInteractive(_settings.ApiScopes)
                                               .WithAuthority(_settings.AuthoritySignUpSignIn, true)
                                               .WithPrompt(Prompt.ForceLogin)
                                               .ExecuteAsync();

                    return result.IdToken;
                }
                catch (MsalServiceException ex) when (ex.ErrorCode == "temporarily_unavailable" || ex.ErrorCode == "network_not_available")
                {
                    // Exceptions thrown from this catch are not caught by the outer
                    // HttpRequestException or Exception clauses, so callers receive these types
                    // directly.
                    throw new NetworkUnavailableException("Network issue. Please check your internet connection.");
                }
                catch (MsalException ex)
                {
                    throw new AuthenticationFailedException("Sign-in failed. Please try again.");
                }
            }
            catch (HttpRequestException ex)
            {
                throw new NetworkUnavailableException("Unable to connect to the authentication server. Please check your internet connection.");
            }
            catch (Exception ex)
            {
                // Every other failure, including AuthenticationFailed-style MSAL errors from the
                // silent path, becomes a plain Exception that keeps only the original message.
                throw new Exception($"An unexpected error occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the email of the first cached account, read from a silently acquired ID token,
        /// or an empty string when no account is cached or interaction would be needed. It does not
        /// reinitialize the client.
        /// </summary>
        public static async Task<string> GetAuthorizedUser()
        {
            var result = string.Empty;
            try
            {
                var accounts = await _application.GetAccountsAsync();
                if (accounts.Any())
                {
                    var silentResult = await _application.AcquireTokenSilent(_settings.ApiScopes, accounts.FirstOrDefault()).ExecuteAsync();
                    // A token without an emails claim throws inside ExtractEmailFromIdToken, and
                    // the general catch below rewraps that error.
                    result = ExtractEmailFromIdToken(silentResult.IdToken);
                }
                else
                {
                    result = string.Empty;
                }
            }
            catch (MsalUiRequiredException)
            {
                result = string.Empty;
            }
            catch (HttpRequestException ex)
            {
                throw new NetworkUnavailableException("Network issue. Unable to determine authorization status.");
            }
            catch (Exception ex)
            {
                throw new Exception($"An unexpected error occurred: {ex.Message}");
            }

            return result;
        }


        /// <summary>
        /// Removes all cached accounts through MSAL, then deletes the cache file too, so a later
        /// run finds nothing to load.
        /// </summary>
        public static async Task SignOutAsync()
        {
            var accounts = await _application.GetAccountsAsync();
            foreach (var account in accounts)
            {
                await _application.RemoveAsync(account);
            }

            if (System.IO.File.Exists(TokenCacheHelper.CacheFilePath))
                System.IO.File.Delete(TokenCacheHelper.CacheFilePath);
        }

        /// <summary>
        /// Only decodes the JWT, because ReadJwtToken performs no signature check, and returns the
        /// value of the first "emails" claim. Null or blank input and unreadable tokens raise
        /// ArgumentException, and a missing claim raises Exception.
        /// </summary>
        private static string ExtractEmailFromIdToken(string idToken)
        {
            if (string.IsNullOrWhiteSpace(idToken))
                throw new ArgumentException("ID token cannot be null or empty.", nameof(idToken));

            var handler = new JwtSecurityTokenHandler();
            if (!handler.CanReadToken(idToken))
                throw new ArgumentException("Invalid ID token format.", nameof(idToken));
            var jwtToken = handler.ReadJwtToken(idToken);
            var emailClaim = jwtToken.Claims.FirstOrDefault(c => c.Type == "emails");
            if (emailClaim != null)
                return emailClaim.Value;

            throw new Exception("Email claim not found in ID token.");
        }

        /// <summary>
        /// Rebuilds the client for the environment, which loads the cache file, and reports whether
        /// any account is cached; it does not check that the account's tokens are still valid.
        /// </summary>
        public static async Task<bool> IsSignInAsync(string oneConnectEnvironment)
        {
            InitWithEnvironment(oneConnectEnvironment);
            var accounts = await _application.GetAccountsAsync();
            return accounts.Any();
        }
    }

    /// <summary>
    /// Persists an MSAL token cache to one file, protected with DPAPI under the current-user scope.
    /// </summary>
    public class TokenCacheHelper
    {
        /// <summary>
        /// Static, so every helper instance, including those from repeated InitWithEnvironment
        /// calls, serializes access to the same file.
        /// </summary>
        private static readonly object FileLock = new object();
        /// <summary>
        /// A relative path, so it resolves against the process's current directory each time it is
        /// used.
        /// </summary>
        public static readonly string CacheFilePath = @"msal_cache.msalcache.bin";
        private readonly ITokenCache _tokenCache;

        public TokenCacheHelper(ITokenCache tokenCache)
        {
            _tokenCache = tokenCache;
            // MSAL calls these around each cache access, keeping the in-memory cache in step with
            // the file.
            _tokenCache.SetBeforeAccess(BeforeAccessNotification);
            _tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                try
                {
                    // The whole cache is reloaded from disk on every access, so changes written by
                    // another instance or run are picked up; no file gives null data.
                    byte[] data = File.Exists(CacheFilePath)
                        ? System.Security.Cryptography.ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, System.Security.Cryptography.DataProtectionScope.CurrentUser)
                        : null;
                    args.TokenCache.DeserializeMsalV3(data);
                }
                catch (Exception e)
                {
                    SDTLoggerBase.Error("BeforeAccessNotification: ", e);
                    // A file that cannot be unprotected or deserialized is deleted, so the next
                    // access starts without it instead of failing the same way.
                    System.IO.File.Delete(CacheFilePath);
                    SDTLoggerBase.Debug("Cache file was deleted as it can not be deserialized");
                }
            }
        }

        private static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // Writes only when MSAL changed the cache, for example after a new token or a removed
            // account; plain reads leave the file untouched.
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    File.WriteAllBytes(CacheFilePath, System.Security.Cryptography.ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
                }
            }
        }
    }

    /// <summary>
    /// Filled from the decrypted JSON, where only ApiScopes, TenantName, ClientId and
    /// SignInPolicyName can be set, with exact-case names by default; the other members are derived
    /// or fixed.
    /// </summary>
    public class OneConnectCommunicationSettings
    {
        public string[] ApiScopes { get; set; }
        public string TenantName { get; set; }
        public string Tenant => $"{TenantName}.onmicrosoft.com";
        public string AzureAdB2CHostname => $"{TenantName}.b2clogin.com";
        public string RedirectUri => "http://localhost";
        public string ClientId { get; set; }
        public string SignInPolicyName { get; set; }
        public string AuthorityBase => $"https://{AzureAdB2CHostname}/tfp/{Tenant}/";
        /// <summary>
        /// For TenantName t and SignInPolicyName p, this gives host t.b2clogin.com with path
        /// tfp/t.onmicrosoft.com/p.
        /// </summary>
        public string AuthoritySignUpSignIn => AuthorityBase + SignInPolicyName;
    }

    /// <summary>
    /// Raised by SignInAsync and GetAuthorizedUser for connection problems, so callers can tell
    /// these apart from rejected credentials.
    /// </summary>
    public class NetworkUnavailableException : Exception
    {
        public NetworkUnavailableException(string message) : base(message) { }
    }

    public class AuthenticationFailedException : Exception
    {
        public AuthenticationFailedException(string message) : base(message) { }
    }
}
