// Stand-in for Xamarin.Auth's OAuth2Authenticator, Account and AuthenticatorCompletedEventArgs: the
// authorization code flow. The authorize URL goes to the presenter, the platform's URL-scheme
// callback hands the redirect to OnPageLoading, the state is checked and the code is exchanged for
// tokens at the token URL (moved to TORSAVEX_SERVER when that setting is given).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username, Dictionary<string, string> properties)
        {
            Username = username;
            Properties = properties;
        }

        public string Username { get; }
        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) { Account = account; }

        public bool IsAuthenticated => Account != null;
        public Account Account { get; }
    }

    public class OAuth2Authenticator
    {
        private readonly string clientId, clientSecret, scope;
        private readonly Uri authorizeUrl, redirectUrl, accessTokenUrl;
        private readonly string requestState = Guid.NewGuid().ToString("N");

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        /// <summary>
        /// getUsernameAsync and isUsingNativeUI are dropped in this stub, so each Account it makes
        /// has a null Username. Xamarin.Auth, by contrast, calls a given getUsernameAsync with the
        /// account's properties to set the username.
        /// </summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.scope = scope;
            this.authorizeUrl = authorizeUrl;
            this.redirectUrl = redirectUrl;
            this.accessTokenUrl = accessTokenUrl;
        }

        public virtual Task<Uri> GetInitialUrlAsync(IDictionary<string, string> query = null)
        {
            var values = new Dictionary<string, string>
            {
                ["client_id"] = clientId,
                ["redirect_uri"] = redirectUrl.AbsoluteUri,
                ["response_type"] = "code",
                ["scope"] = scope,
                ["state"] = requestState
            };
            if (query != null)
                foreach (var pair in query) values[pair.Key] = pair.Value;
            var queryString = string.Join("&", values.Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value)}"));
            return Task.FromResult(new Uri($"{authorizeUrl.AbsoluteUri}?{queryString}"));
        }

        /// <summary>
        /// Called with every URL the sign-in browser loads; only the redirect URL is acted on.
        /// </summary>
        public async void OnPageLoading(Uri url)
        {
            if (!url.AbsoluteUri.StartsWith(redirectUrl.AbsoluteUri, StringComparison.OrdinalIgnoreCase)) return;

            var values = url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
            Account account = null;
            if (values.TryGetValue("state", out var state) && state == requestState && values.TryGetValue("code", out var code))
            {
                try
                {
                    var tokens = await RequestAccessTokenAsync(new Dictionary<string, string>
                    {
                        ["grant_type"] = "authorization_code",
                        ["code"] = code,
                        ["redirect_uri"] = redirectUrl.AbsoluteUri,
                        ["client_id"] = clientId,
                        ["client_secret"] = clientSecret
                    });
                    account = new Account(null, tokens);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"auth: {e.Message}");
                }
            }
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        /// <summary>
        /// Posts the form to the token URL; a refusal throws.
        /// </summary>
        public virtual async Task<Dictionary<string, string>> RequestAccessTokenAsync(IDictionary<string, string> queryValues)
        {
            using (var client = new HttpClient())
            {
                var response = await client.PostAsync(ServerUrl(accessTokenUrl), new FormUrlEncodedContent(queryValues));
                var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                if (!response.IsSuccessStatusCode || json["error"] != null)
                    throw new InvalidOperationException($"Token request refused: {json["error"]}");
                return json.Properties().ToDictionary(p => p.Name, p => p.Value.ToString());
            }
        }

        /// <summary>
        /// The TORSAVEX_SERVER setting points the code's https://*.example addresses at another base.
        /// </summary>
        private static Uri ServerUrl(Uri url)
        {
            var server = Environment.GetEnvironmentVariable("TORSAVEX_SERVER");
            return string.IsNullOrEmpty(server) || !url.Host.EndsWith(".example")
                ? url
                : new Uri(new Uri(server), url.PathAndQuery.TrimStart('/'));
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    /// <summary>
    /// Stand-in presenter: opens the authorize URL in the device's browser and passes on Completed.
    /// </summary>
    public class OAuthLoginPresenter
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public async void Login(OAuth2Authenticator authenticator)
        {
            authenticator.Completed += (sender, e) => Completed?.Invoke(sender, e);
            var url = await authenticator.GetInitialUrlAsync();
            await Xamarin.Essentials.Browser.OpenAsync(url.AbsoluteUri, new Xamarin.Essentials.BrowserLaunchOptions());
        }
    }
}
