/*
 * Checks starting and signing in through the shared PhoneFixture: the splash and login pages on a
 * clean start, the stored account, a rejected code exchange and a restart that rebuilds the
 * session from storage. The rejection test swaps PhoneHooks.Browser for a wrapper and restores it
 * in finally, because later tests use the same hook.
 */
using Newtonsoft.Json;
using NorvoTro.Authentication;
using NorvoTro.Models;
using NorvoTro.Phone;
using NorvoTro.Services;
using NorvoTro.Views;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Account = NorvoTro.Models.Account;

namespace NorvoTro.Tests
{
    /// <summary>
    /// Jobs 1 and 2: start and sign in.
    /// </summary>
    [Collection("Phone")]
    public class StartAndSignInTests
    {
        private readonly PhoneFixture phone;

        public StartAndSignInTests(PhoneFixture phone) { this.phone = phone; }

        [Fact]
        public async Task FreshStartShowsSplashPageThenLoginPage()
        {
            var from = Handset.Log.Count;
            await phone.StartSignedOutAsync();

            // Only "page: " entries logged after the start count, so the splash page must come
            // first and the login page second.
            var pages = Handset.Log.Skip(from).Where(l => l.StartsWith("page: ")).ToList();
            Assert.StartsWith("page: SplashPage", pages[0]);
            Assert.StartsWith("page: LoginPage", pages[1]);
        }

        [Fact]
        public async Task SignInStoresTheAccountAndShowsMainPage()
        {
            await phone.SignInAsync("I100001");
            // Each SignInAsync clears the account store first, so the second token comes from a
            // fresh sign-in.
            var firstPictureToken = AccountStore.Default.PictureToken;
            await phone.SignInAsync("I100002");

            // Signed out and in as somebody else: the picture token is that person's own.
            Assert.NotEqual(firstPictureToken, AccountStore.Default.PictureToken);
            var stored = JsonConvert.DeserializeObject<Account>(await SecureStorage.GetAsync("TorsavexAccount"));
            Assert.Equal("I100002@torsavex.example", stored.Username);
            Assert.Equal("I100002@torsavex.example", AccountStore.Default.Username);
            Assert.False(string.IsNullOrEmpty(stored.RefreshToken));
        }

        [Fact]
        public async Task SignInWithAVerifierThatDoesNotFitTheChallengeStaysOnLoginPage()
        {
            var login = await phone.StartSignedOutAsync();
            var browser = PhoneHooks.Browser;
            var completed = new TaskCompletionSource<AuthenticatorCompletedEventArgs>();
            PhoneHooks.Browser = url =>
            {
                // The handler is attached when the browser hook runs, so it catches the result of
                // this sign-in attempt.
                AuthenticationState.Authenticator.Completed += (s, e) => completed.TrySetResult(e);
                // The challenge on its way to the server no longer belongs to the app's verifier.
                return browser(url.Replace("code_challenge=", "code_challenge=x"));
            };
            try
            {
                await PhoneFixture.Tap(login.FindByName<Button>("LoginButton"));

                Assert.False((await completed.Task.WaitAsync(TimeSpan.FromSeconds(10))).IsAuthenticated);
                // The pause gives any navigation that follows completion time to happen before the
                // visible page is checked.
                await Task.Delay(200);
                Assert.IsType<LoginPage>(await Handset.RunAsync(() => Handset.VisiblePage));
            }
            finally
            {
                PhoneHooks.Browser = browser;
            }
        }

        [Fact]
        public async Task RestartWithAStoredAccountShowsMainPageAndRestoresTheToken()
        {
            await phone.SignInAsync("I100001");
            await phone.ForgetInMemoryAsync();

            // The in-memory account and token were cleared, so reaching IdCardPage and reading
            // people/me depend on the stored account.
            Handset.Start();
            await Handset.WaitForPageAsync<IdCardPage>();
            while (!AccountStore.Default.AccountLoaded) await Task.Delay(20);

            var me = await Handset.RunAsync(() => TorsavexClient.Default.GetAuthenticatedAsync<Person>("people/me"));
            Assert.Equal("I100001", me.Id);
        }
    }
}
