/*
 * Checks how the app's data layer uses the MonkeyCache barrel, how it behaves offline, how it
 * turns failed requests into exceptions or an error message, and how it refreshes access tokens.
 * Each test drives the app on the Handset loop after PhoneFixture signs in. Tests plant entries
 * with Barrel.Current.Add, switch Handset.NetworkAccess and read the saved account back from
 * SecureStorage, and they undo network changes in finally blocks. Listener is a local ASP.NET Core
 * server that a test points TORSAVEX_SERVER at to get a chosen status and a record of the paths
 * requested. Disposing the Listener points the setting back.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MonkeyCache.LiteDB;
using Newtonsoft.Json;
using NorvoTro.Authentication;
using NorvoTro.Exceptions;
using NorvoTro.Models;
using NorvoTro.Phone;
using NorvoTro.Services;
using NorvoTro.ViewModels;
using NorvoTro.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Account = NorvoTro.Models.Account;

namespace NorvoTro.Tests
{
    /// <summary>Job 15: cache, offline use, errors and token refresh under every list.</summary>
    [Collection("Phone")]
    public class DataAccessTests
    {
        private readonly PhoneFixture phone;
        public DataAccessTests(PhoneFixture phone) { this.phone = phone; }

        static TorsavexClient Client => TorsavexClient.Default;
        /// <summary>
        /// Fetches the signed-in person (or another path) through the client on the handset, so the
        /// token handling under test takes part.
        /// </summary>
        static Task<Person> Me(string url = "people/me") => Run(() => Client.GetAuthenticatedAsync<Person>(url));
        static IDataService Data => DependencyService.Get<IDataService>();
        /// <summary>
        /// Runs f on the handset loop and turns a hang into a TimeoutException after 20 s, so a
        /// stuck request fails the test instead of blocking the collection.
        /// </summary>
        static Task<T> Run<T>(Func<Task<T>> f) => Handset.RunAsync(f).WaitAsync(TimeSpan.FromSeconds(20));
        /// <summary>
        /// Reads the account exactly as the app saved it, as JSON under "TorsavexAccount", blocking
        /// on the secure-storage read.
        /// </summary>
        static Account Stored() => JsonConvert.DeserializeObject<Account>(SecureStorage.GetAsync("TorsavexAccount").Result);

        /// <summary>
        /// Polls the condition on the handset every 20 ms. The throw sits inside the delay's
        /// argument, so the 1000th failed check (about 20 s of delays) throws instead of waiting
        /// again.
        /// </summary>
        static async Task Until(Func<bool> condition)
        {
            for (var i = 0; !await Handset.RunAsync(condition); i++) await Task.Delay(i < 1000 ? 20 : throw new TimeoutException());
        }

        static async Task<NewsFeedViewModel> OpenNewsAsync(MainPage main)
        {
            // Selecting the News entry in the menu list is what makes MainPage navigate, as a tap
            // would.
            await Handset.RunAsync(() => ((MenuPage)main.Master).FindByName<ListView>("ListViewMenu").SelectedItem =
                ((MenuViewModel)main.Master.BindingContext).MenuItems.First(i => i.Id == MenuItemType.News));
            var vm = (NewsFeedViewModel)(await Handset.WaitForPageAsync<NewsFeedPage>()).BindingContext;
            // Loading has settled once ResultItems and ResultEmpty differ, that is, once the view
            // model shows either items or the empty state.
            await Until(() => vm.ResultItems != vm.ResultEmpty);
            return vm;
        }

        [Fact]
        public async Task NewsComesFromTheCacheUntilPulledToRefresh()
        {
            var main = await phone.SignInAsync();
            // The key is the one the news page asks for, and the one-day lifetime keeps the entry
            // fresh, so opening the page must not reach the server.
            Barrel.Current.Add("newsfeeds/Torsavex/?items=15", new NewsFeed { Title = "Cached", Items = new[] { new NewsItem() } }, TimeSpan.FromDays(1));

            var vm = await OpenNewsAsync(main);
            Assert.Equal("Cached", await Handset.RunAsync(() => vm.Title));

            await Handset.RunAsync(() => ((IListViewController)Handset.VisiblePage.FindByName<ListView>("ItemsListView")).SendRefreshing());
            // Pull-to-refresh has to bypass the fresh entry; the server's feed brings 15 items and
            // a different title.
            await Until(() => vm.Items.Count == 15 && vm.Title != "Cached");
        }

        [Theory]
        [InlineData(1, false, true, true)]    // fresh: the cache
        [InlineData(-1, false, true, false)]  // expired: the server
        [InlineData(1, true, true, false)]    // forced: the server
        [InlineData(-1, true, false, true)]   // offline: the cache, even expired and forced
        public async Task CachedEntryIsUsedOnlyWhenFreshOrOffline(int hours, bool force, bool online, bool fromCache)
        {
            const string url = "people/I100002";
            await phone.SignInAsync();
            // A negative lifetime plants an entry that is already expired, which gives the
            // "expired" and "offline" rows.
            Barrel.Current.Add(url, new Person { DisplayName = "Planted" }, TimeSpan.FromHours(hours));
            Handset.NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
            // Network access is put back in finally because the Phone collection shares one
            // handset and later tests expect to be online.
            try
            {
                // Trace of the offline row (-1, true, false, true): the expired entry is returned
                // though force is set, and nothing new is written, so it stays expired. In the
                // expired online row, the server's answer replaces it with a five-minute lifetime,
                // so IsExpired turns false.
                var person = await Run(() => Data.GetCachedAuthenticated<Person>(url, TimeSpan.FromMinutes(5), force));
                Assert.Equal(fromCache ? "Planted" : "Joost Jansen", person.DisplayName);
                // An answer from the server is cached for its time.
                Assert.Equal(hours < 0 && fromCache, Barrel.Current.IsExpired(url));
            }
            finally { Handset.NetworkAccess = NetworkAccess.Internet; }
        }

        /// <summary>
        /// Clears AccountStore's in-memory picture token through reflection, so the next load must
        /// take it from the cache or the server.
        /// </summary>
        static void ForgetPictureToken() => typeof(AccountStore).GetProperty("PictureToken").SetValue(AccountStore.Default, null);

        /// <summary>
        /// Simulates a cold start: in-memory state is dropped, the token is forgotten, and Start
        /// runs again. Then it waits until AccountStore holds a picture token, whichever source it
        /// came from.
        /// </summary>
        async Task<string> RestartForgettingPictureTokenAsync()
        {
            await phone.ForgetInMemoryAsync();
            ForgetPictureToken();
            Handset.Start();
            await Until(() => !string.IsNullOrEmpty(AccountStore.Default.PictureToken));
            return AccountStore.Default.PictureToken;
        }

        [Fact]
        public async Task PictureTokenIsAskedOnlyWhenNoneIsCached()
        {
            const string key = "torsavex-picture-token";
            await phone.SignInAsync();
            // A fresh cached token must be used as it is, without a request.
            Barrel.Current.Add(key, "planted", TimeSpan.FromDays(1));
            Assert.Equal("planted", await RestartForgettingPictureTokenAsync());

            // An expired entry makes the start fetch a new token, which the data service then
            // hands out as well.
            Barrel.Current.Add(key, "planted", TimeSpan.FromDays(-1));
            var fetched = await RestartForgettingPictureTokenAsync();
            Assert.NotEqual("planted", fetched);
            Assert.Equal(fetched, Data.GetPictureToken());
        }

        [Fact]
        public async Task FailuresBecomeTheirExceptionsAndErrorMsg()
        {
            var main = await phone.SignInAsync();
            // A 404 becomes NotFoundException, which keeps the requested path.
            Assert.Equal("people/nobody", (await Assert.ThrowsAsync<NotFoundException>(() => Me("people/nobody"))).Url);

            Handset.NetworkAccess = NetworkAccess.None;
            try { await Assert.ThrowsAsync<NoInternetException>(() => Me()); }
            finally { Handset.NetworkAccess = NetworkAccess.Internet; }

            // await using disposes the listener at the end of the test, which restores
            // TORSAVEX_SERVER and stops the server.
            await using var other = await Listener.StartAsync(403);
            Assert.Equal("people/me", (await Assert.ThrowsAsync<ForbiddenException>(() => Me())).Url);

            other.Status = 200; // a null answer is handed back but not cached
            Assert.Null(await Run(() => Data.GetCachedAuthenticated<Person>("people/null", TimeSpan.FromDays(1))));
            Assert.False(Barrel.Current.Exists("people/null"));

            // The news page catches the failure and shows it in ErrorMsg, which carries the status
            // code.
            other.Status = 500;
            Assert.Contains("500", (await OpenNewsAsync(main)).ErrorMsg);
        }

        [Fact]
        public async Task UnknownAccessTokenIsRefreshedOnceAndTheRequestRetried()
        {
            await phone.SignInAsync();
            var before = Stored();
            // An access token the server does not know makes the next request come back 401, which
            // should trigger a refresh.
            Client.SetAccessToken("unknown");

            Assert.Equal("I100001", (await Me()).Id);
            var after = Stored();
            // A refresh keeps the username and identity token but must store the new refresh
            // token, since the old one is spent.
            Assert.Equal((before.Username, before.IdentityToken), (after.Username, after.IdentityToken));
            Assert.NotEqual(before.RefreshToken, after.RefreshToken);
            Assert.InRange(after.ValidUntil, DateTimeOffset.UtcNow.AddSeconds(3570), DateTimeOffset.UtcNow.AddSeconds(3590)); // 10 s early
            // An account cannot be built from properties that hold only an access token; the
            // missing keys throw.
            Assert.Throws<KeyNotFoundException>(() => Account.FromProperties(new Dictionary<string, string> { ["access_token"] = "a" }));

            // Requests refused together share one refresh: the server spends a refresh token on use.
            Client.SetAccessToken("unknown");
            Assert.All(await Task.WhenAll(Me(), Me()), p => Assert.Equal("I100001", p.Id));

            // A refused refresh ends in the 401.
            await Run(async () => { await AccountStore.Default.UpdateAccount(new Account { AccessToken = "unknown", RefreshToken = "unknown" }); return 0; });
            // When the refresh itself is refused, the original 401 surfaces as an
            // HttpRequestException with its status code.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<HttpRequestException>(() => Me())).StatusCode);

            // A granted refresh whose retry is refused again is not refreshed a second time.
            await using var other = await Listener.StartAsync(401);
            await Assert.ThrowsAsync<HttpRequestException>(() => Me());
            // The exact path list proves a single refresh: the refused request, one token request,
            // and one retry. A second refresh would add another "/connect/token".
            Assert.Equal(new[] { "/people/me", "/connect/token", "/people/me" }, other.Paths);
        }

        [Fact]
        public async Task AccountSavedWhileItsTokenIsRefreshedIsStoredWithTheNewTokens()
        {
            await phone.SignInAsync();
            var signedIn = Stored();
            signedIn.AccessToken = "expired";
            // With the cache emptied and the picture token forgotten, the picture token cannot
            // come from memory or the cache.
            Barrel.Current.EmptyAll();
            ForgetPictureToken();

            await Run(async () => { await AccountStore.Default.SaveAccount(signedIn); return 0; });

            // The save must write the tokens obtained by the refresh, not the "expired" ones it
            // was given.
            Assert.NotEqual("expired", Stored().AccessToken);
            await RestartForgettingPictureTokenAsync();
            Assert.Equal("I100001", (await Me()).Id);
        }

        // A tiny server of the test's own (the stand-in never answers 403): new tokens at the token URL,
        // Status and "null" elsewhere; TORSAVEX_SERVER points at it until disposed.
        sealed class Listener : IAsyncDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port; the real address is read from Urls after
            /// the server starts.
            /// </summary>
            readonly WebApplication app = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
            /// <summary>
            /// Keeps the earlier server setting so disposal can put it back.
            /// </summary>
            readonly string server = Environment.GetEnvironmentVariable("TORSAVEX_SERVER");
            /// <summary>
            /// Status is read on each request, so a test can change the answer between calls on one
            /// listener.
            /// </summary>
            public int Status;
            /// <summary>
            /// Paths is locked while written, because requests may be handled at the same time.
            /// </summary>
            public readonly List<string> Paths = new();

            public static async Task<Listener> StartAsync(int status)
            {
                var l = new Listener { Status = status };
                l.app.Run(c =>
                {
                    lock (l.Paths) l.Paths.Add(c.Request.Path);
                    // The token path always grants new tokens, whatever Status is, so refreshes
                    // succeed and only the other requests get the chosen status.
                    if (c.Request.Path == "/connect/token")
                        return c.Response.WriteAsync("{\"access_token\":\"a\",\"id_token\":\"i\",\"refresh_token\":\"r\",\"expires_in\":60,\"scope\":\"openid\"}");
                    c.Response.StatusCode = l.Status;
                    return c.Response.WriteAsync("null");
                });
                await l.app.StartAsync();
                // The trailing slash makes the base a directory, so relative request paths combine
                // beneath it.
                Environment.SetEnvironmentVariable("TORSAVEX_SERVER", l.app.Urls.First() + "/");
                return l;
            }

            public async ValueTask DisposeAsync()
            {
                // The setting is restored before the server stops, so no request is sent to the
                // stopped listener.
                Environment.SetEnvironmentVariable("TORSAVEX_SERVER", server);
                await app.StopAsync();
            }
        }
    }
}
