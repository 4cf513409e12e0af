/*
 * Sends authenticated requests to the school API and turns the JSON replies into objects.
 * SendAuthenticatedAsync checks connectivity, adds a bearer token and maps 404 and 403 to
 * exceptions. On a 401 it awaits the shared refresh from RefreshTokensOnce and then retries once.
 * A successful refresh stores the new account and access token, and the retry uses them. Every
 * URL, for the API and for the token endpoint alike, passes through ServerUrl first.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NorvoTro.Authentication;
using NorvoTro.Exceptions;
using NorvoTro.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace NorvoTro.Services
{
    /// <summary>
    /// Client of the school's web API. Requests carry the access token; a 401 refreshes the tokens
    /// once with the refresh token and retries.
    /// </summary>
    public class TorsavexClient
    {
        public const string BaseUrl = "https://api.school.example/";

        public static TorsavexClient Default => torsavexClient.Value;
        /// <summary>
        /// Lazy builds the single instance the first time Default is read, and the private
        /// constructor keeps other code from making more.
        /// </summary>
        private static readonly Lazy<TorsavexClient> torsavexClient = new Lazy<TorsavexClient>(() => new TorsavexClient());

        /// <summary>
        /// One HttpClient serves the API and token requests for the whole life of the instance.
        /// </summary>
        private readonly HttpClient httpClient = new HttpClient();
        private string accessToken;
        /// <summary>
        /// Starts as a completed task so the first RefreshTokensOnce call begins a refresh. After
        /// that it holds the latest refresh until a newer one replaces it.
        /// </summary>
        private Task<bool> refresh = Task.FromResult(false);

        private TorsavexClient() { }

        public void SetAccessToken(string accessToken) => this.accessToken = accessToken;

        public Task<T> GetAuthenticatedAsync<T>(string endpoint, string accessToken = null) =>
            SendAuthenticatedAsync<T>(HttpMethod.Get, endpoint, null, accessToken, true);

        public Task<T> PostAuthenticatedAsync<T>(string endpoint, HttpContent content, string accessToken = null) =>
            SendAuthenticatedAsync<T>(HttpMethod.Post, endpoint, content, accessToken, true);

        private async Task<T> SendAuthenticatedAsync<T>(HttpMethod method, string endpoint, HttpContent content, string accessToken, bool mayRefresh)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException();

            var request = new HttpRequestMessage(method, ServerUrl(BaseUrl + endpoint)) { Content = content };
            // A token passed by the caller wins over the stored one. The retry passes null, so it
            // uses the token the refresh has just stored.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken ?? this.accessToken);
            var response = await httpClient.SendAsync(request);

            switch (response.StatusCode)
            {
                // A 401 leads to a refresh only on the first try and only if the refresh succeeds.
                // Otherwise the case does not match, and EnsureSuccessStatusCode throws for the
                // 401.
                case HttpStatusCode.Unauthorized when mayRefresh && await RefreshTokensOnce():
                    // mayRefresh is false here, so a second 401 falls through to
                    // EnsureSuccessStatusCode instead of starting another refresh.
                    return await SendAuthenticatedAsync<T>(method, endpoint, content, null, false);
                case HttpStatusCode.NotFound:
                    throw new NotFoundException(endpoint);
                case HttpStatusCode.Forbidden:
                    throw new ForbiddenException(endpoint);
            }

            // Any other failing status throws HttpRequestException. A successful body is
            // deserialized into T.
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Requests refused together share one refresh, since the server spends a refresh token on use.
        /// </summary>
        private Task<bool> RefreshTokensOnce() => refresh.IsCompleted ? refresh = RefreshTokens() : refresh;

        /// <summary>
        /// Gets new tokens with the stored refresh token; false when there is none or it is refused.
        /// </summary>
        private async Task<bool> RefreshTokens()
        {
            var refreshToken = AccountStore.Default.GetRefreshToken();
            // With no stored refresh token no request is sent, and the caller's 401 then throws
            // through EnsureSuccessStatusCode.
            if (string.IsNullOrEmpty(refreshToken)) return false;

            // Posts a refresh_token grant as a form, with the client id and secret in the body.
            var response = await httpClient.PostAsync(ServerUrl(AuthenticationSettings.TokenUrl), new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken },
                { "client_id", AuthenticationSettings.ClientId },
                { "client_secret", AuthenticationSettings.ClientSecret }
            }));
            // A refused refresh leaves the stored account and the access token as they were.
            if (!response.IsSuccessStatusCode) return false;

            // The fields of the token response, read as a string dictionary, become the properties
            // of the account.
            var account = Account.FromProperties(JsonConvert.DeserializeObject<Dictionary<string, string>>(await response.Content.ReadAsStringAsync()));
            await AccountStore.Default.UpdateAccount(account);
            SetAccessToken(account.AccessToken);
            return true;
        }

        /// <summary>
        /// The TORSAVEX_SERVER setting points the code's https://*.example addresses at another base.
        /// </summary>
        private static string ServerUrl(string url)
        {
            var server = Environment.GetEnvironmentVariable("TORSAVEX_SERVER");
            var uri = new Uri(url);
            return string.IsNullOrEmpty(server) || !uri.Host.EndsWith(".example")
                ? url
                : new Uri(new Uri(server), uri.PathAndQuery.TrimStart('/')).AbsoluteUri;
        }
    }
}
