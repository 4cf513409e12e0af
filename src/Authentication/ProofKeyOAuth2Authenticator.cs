/*
 * Extends the Xamarin.Auth OAuth2 authenticator with a proof key. The constructor draws one random
 * verifier for each instance. GetInitialUrlAsync sends the SHA-256 hash of that verifier as the
 * challenge in the authorize URL. RequestAccessTokenAsync adds the verifier itself to the code
 * exchange. Both calls must go through the same instance, because the verifier lives only in its
 * readonly field.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Auth;

namespace NorvoTro.Authentication
{
    /// <summary>
    /// OAuth2 code flow with a proof key (PKCE, RFC 7636, S256): the authorize URL carries the
    /// challenge and the code exchange the verifier, so an intercepted code is of no use.
    /// </summary>
    public class ProofKeyOAuth2Authenticator : OAuth2Authenticator
    {
        private readonly string codeVerifier;

        public ProofKeyOAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
            : base(clientId, clientSecret, scope, authorizeUrl, redirectUrl, accessTokenUrl, getUsernameAsync, isUsingNativeUI)
        {
            // 32 random bytes become 44 Base64 characters with one '=' pad, so the verifier is 43
            // characters long, the shortest length PKCE allows.
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            codeVerifier = Base64Url(bytes);
        }

        public override Task<Uri> GetInitialUrlAsync(IDictionary<string, string> query = null)
        {
            string challenge;
            using (var sha256 = SHA256.Create())
                challenge = Base64Url(sha256.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));

            // The caller's query, or an empty one, is copied so the caller's dictionary is not
            // changed, and the indexer sets replace any challenge keys already in it.
            return base.GetInitialUrlAsync(new Dictionary<string, string>(query ?? new Dictionary<string, string>())
            {
                ["code_challenge"] = challenge,
                ["code_challenge_method"] = "S256"
            });
        }

        public override Task<Dictionary<string, string>> RequestAccessTokenAsync(IDictionary<string, string> queryValues)
        {
            // The Dictionary copy constructor throws ArgumentNullException when queryValues is
            // null.
            return base.RequestAccessTokenAsync(new Dictionary<string, string>(queryValues)
            {
                ["code_verifier"] = codeVerifier
            });
        }

        /// <summary>
        /// Base64 with '-' and '_' in place of '+' and '/' and no '=' padding, so the value can go
        /// into a URL without escaping.
        /// </summary>
        private static string Base64Url(byte[] bytes) =>
            Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
