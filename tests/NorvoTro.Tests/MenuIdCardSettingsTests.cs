/*
 * Drives the signed-in app on the Handset loop to check four things. It checks which entries the
 * menu lists for a staff role, for a failed role lookup and for the Developer flag. It checks that
 * menu pages are built once and reused. It also checks the ID card's fields and clock, and the
 * settings page's version label, cache clearing, sign-out and hidden developer toggle.
 * AccountStore's private roles and developer fields are read or cleared through reflection.
 * MenuCheckedAsync is awaited before menu titles are read. Tests that change the network or the
 * stored Developer flag put them back in finally blocks.
 */
using System.Reflection;
using Lottie.Forms;
using MonkeyCache.LiteDB;
using NorvoTro.Authentication;
using NorvoTro.Models;
using NorvoTro.Phone;
using NorvoTro.Services;
using NorvoTro.ViewModels;
using NorvoTro.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace NorvoTro.Tests
{
    /// <summary>Jobs 3, 4 and 14: menu, ID card and settings.</summary>
    [Collection("Phone")]
    public class MenuIdCardSettingsTests
    {
        /// <summary>
        /// Menu titles in display order for a person without the staff role.
        /// </summary>
        static readonly string[] BaseMenu = { "Melviro card", "Schedule", "Canvas", "Employees", "Announcements", "News", "Hello Talent", "Settings" };
        /// <summary>
        /// The staff menu adds "empl. Announcements" and "Planning" at fixed places among the base
        /// entries.
        /// </summary>
        static readonly string[] StaffMenu = { "Melviro card", "Schedule", "empl. Announcements", "Canvas", "Employees", "Announcements", "News", "Planning", "Hello Talent", "Settings" };
        /// <summary>
        /// Binding flags for reaching AccountStore's private instance fields.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private readonly PhoneFixture phone;

        public MenuIdCardSettingsTests(PhoneFixture phone) { this.phone = phone; }

        static ListView MenuList(MainPage main) => ((MenuPage)main.Master).FindByName<ListView>("ListViewMenu");

        static Task<string[]> TitlesAsync(ListView list) => Handset.RunAsync(() => ((IEnumerable<HomeMenuItem>)list.ItemsSource).Select(i => i.Title).ToArray());

        /// <summary>
        /// Setting SelectedItem is what makes MainPage navigate; the method then waits for the page
        /// of the expected type to show.
        /// </summary>
        static async Task<TPage> SelectAsync<TPage>(ListView list, MenuItemType type) where TPage : Page
        {
            await Handset.RunAsync(() => list.SelectedItem = ((IEnumerable<HomeMenuItem>)list.ItemsSource).First(i => i.Id == type));
            return await Handset.WaitForPageAsync<TPage>();
        }

        /// <summary>
        /// Polls every 20 ms and throws once the condition is still false after the 10 s deadline.
        /// </summary>
        static async Task WaitUntilAsync(Func<bool> condition)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(10); !await Handset.RunAsync(condition); await Task.Delay(20))
                if (DateTime.UtcNow > deadline) throw new TimeoutException();
        }

        // The menu's role check is done once AccountStore holds the roles (offline: at once) and the loop has turned.
        static async Task MenuCheckedAsync()
        {
            // The roles field stays null until the lookup has filled it. Offline, the wait ends at
            // once because no lookup will come.
            var roles = typeof(AccountStore).GetField("roles", Private);
            await WaitUntilAsync(() => roles.GetValue(AccountStore.Default) != null || Connectivity.NetworkAccess != NetworkAccess.Internet);
            // An empty action queued on the handset only returns after the work queued before it,
            // so the menu has been rebuilt when titles are read.
            await Handset.RunAsync(() => { });
        }

        // Puts back the stored Developer flag and AccountStore's in-memory copy.
        static async Task RestoreDeveloperAsync(string stored)
        {
            if (stored == null) SecureStorage.Remove("Developer"); else await SecureStorage.SetAsync("Developer", stored);
            // Clearing the in-memory copy leaves none of the test's changed value in AccountStore.
            typeof(AccountStore).GetField("developer", Private).SetValue(AccountStore.Default, null);
        }

        [Fact]
        public async Task MenuOfAStaffMemberShowsTheChosenPagesBuiltOnce()
        {
            // As MainPage shows, with the role lookup on its way, the menu hides and shows again.
            Action<string> again = line => { if (line.StartsWith("page: IdCardPage") && Application.Current.MainPage is MainPage m) { m.Master.SendDisappearing(); m.Master.SendAppearing(); } };
            Handset.Logged += again;
            MainPage main;
            // The handler is removed in finally so it cannot fire in later tests.
            try { main = await phone.SignInAsync("I100001"); } finally { Handset.Logged -= again; }
            var list = MenuList(main);
            await MenuCheckedAsync();
            Assert.Equal(StaffMenu, await TitlesAsync(list));

            var idCard = await Handset.WaitForPageAsync<IdCardPage>();
            var settings = await SelectAsync<SettingsPage>(list, MenuItemType.Settings);
            // Same instances on reselection prove pages are kept and reused rather than built
            // again.
            Assert.Same(idCard, await SelectAsync<IdCardPage>(list, MenuItemType.IdCard));
            Assert.Same(settings, await SelectAsync<SettingsPage>(list, MenuItemType.Settings));

            await Handset.RunAsync(() => main.NavigateFromMenu((int)MenuItemType.Groups));
            // Groups has no page of its own; it shows an EmptyPage titled with the entry's name.
            Assert.Equal("Groups", (await Handset.WaitForPageAsync<EmptyPage>()).Title);

            // A tablet in landscape shows the menu beside the page (the platform then bars closing it): it stays.
            await Handset.RunAsync(() => { main.IsPresented = true; main.CanChangeIsPresented = false; });
            try
            {
                await Handset.RunAsync(() => main.NavigateFromMenu((int)MenuItemType.IdCard));
                Assert.Same(idCard, await Handset.WaitForPageAsync<IdCardPage>());
                Assert.True(main.IsPresented);
            }
            finally { await Handset.RunAsync(() => main.CanChangeIsPresented = true); }
        }

        [Theory]
        [InlineData("I100003", null, false, false)]   // no role "medewerker": base menu
        [InlineData("I100001", null, true, false)]    // role lookup fails: base menu
        [InlineData("I100003", "True", true, true)]   // Developer flag: staff entries without a lookup
        public async Task MenuAddsStaffEntriesOnlyForTheRoleOrTheDeveloperFlag(string person, string developer, bool offline, bool staff)
        {
            await phone.SignInAsync(person);
            await MenuCheckedAsync();
            // In-memory state is dropped so the restarted app reads the roles and the Developer
            // flag again.
            await phone.ForgetInMemoryAsync();
            // The stored flag is saved so it can be put back whatever the row sets.
            var stored = await SecureStorage.GetAsync("Developer");
            try
            {
                await RestoreDeveloperAsync(developer);
                // The network is set before Start because the role lookup runs at start. Row two
                // (I100001 offline) thus has a staff member whose lookup fails, who sees only the
                // base menu.
                Handset.NetworkAccess = offline ? NetworkAccess.None : NetworkAccess.Internet;
                Handset.Start();
                await Handset.WaitForPageAsync<IdCardPage>();
                await MenuCheckedAsync();
                Assert.Equal(staff ? StaffMenu : BaseMenu, await TitlesAsync(MenuList(await Handset.RunAsync(() => (MainPage)Application.Current.MainPage))));
            }
            finally
            {
                Handset.NetworkAccess = NetworkAccess.Internet;
                await RestoreDeveloperAsync(stored);
            }
        }

        [Fact]
        public async Task IdCardShowsThePersonAndAClockThatStopsWhenHidden()
        {
            var main = await phone.SignInAsync("I100002");
            var vm = (IdCardViewModel)(await Handset.WaitForPageAsync<IdCardPage>()).BindingContext;
            // The QR code URL is set last of the fields checked, so its arrival marks the card as
            // filled.
            await WaitUntilAsync(() => vm.QrCodeUrl != null);
            var api = "https://api.school.example/";
            var token = AccountStore.Default.PictureToken;
            // Both URLs carry the current picture token; the photo is asked for as a 500 by 500
            // crop anchored at the top.
            Assert.Equal(new[] { "Joost Jansen", "joost.jansen@school.example", "I100002@torsavex.example", "100002",
                $"{api}pictures/I100002.jpg?access_token={token}&height=500&width=500&mode=crop&anchor=top", $"{api}qrcode/I100002.png?access_token={token}" },
                new[] { vm.Name, vm.Mail, vm.UserId, vm.EmployeeId, vm.PhotoUrl.AbsoluteUri, vm.QrCodeUrl.AbsoluteUri });

            var time = vm.Time;
            // Shows the clock runs while the card is visible.
            await WaitUntilAsync(() => vm.Time != time);

            await SelectAsync<SettingsPage>(MenuList(main), MenuItemType.Settings);
            await Task.Delay(1500); // a tick already due may still come
            time = vm.Time;
            // With the card hidden, the displayed time must not change for 2.5 s.
            await Task.Delay(2500);
            Assert.Equal(time, vm.Time);
        }

        [Fact]
        public async Task SettingsShowTheVersionClearTheCacheAndSignOut()
        {
            var settings = await SelectAsync<SettingsPage>(MenuList(await phone.SignInAsync("I100001")), MenuItemType.Settings);
            var grid = (Grid)settings.Content;
            // The version label is built from AppInfo.VersionString.
            Assert.Contains($"Version {AppInfo.VersionString}", await Handset.RunAsync(() => grid.Children.OfType<Label>().Select(l => l.Text).ToArray()));

            // Cached list of people with a one-day lifetime; the first call fills the "people"
            // entry.
            Task<Person[]> People() => Handset.RunAsync(() => DependencyService.Get<IDataService>().GetCachedAuthenticated<Person[]>("people", TimeSpan.FromDays(1)));
            await People();
            // The cache button removes the entry even though it is still fresh.
            await PhoneFixture.Tap(settings.FindByName<Button>("CacheButton"));
            Assert.False(Barrel.Current.Exists("people"));
            Assert.Equal(7, (await People()).Length); // fetched again, and cached again

            await PhoneFixture.Tap(grid.Children.OfType<Button>().Single(b => b.Text == "Signout"));
            await Handset.WaitForPageAsync<LoginPage>();
            // Sign-out deletes the stored account and unloads it, empties the cache, and leaves
            // the client unable to make authenticated requests.
            Assert.Null(await SecureStorage.GetAsync("TorsavexAccount"));
            Assert.False(AccountStore.Default.AccountLoaded);
            Assert.False(Barrel.Current.Exists("people"));
            await Assert.ThrowsAnyAsync<Exception>(() => Handset.RunAsync(() => TorsavexClient.Default.GetAuthenticatedAsync<Person>("people/me")));
        }

        [Fact]
        public async Task ThreeGearTapsTurnSignoutIntoTheDeveloperToggleUntilTwoQuietSeconds()
        {
            var settings = await SelectAsync<SettingsPage>(MenuList(await phone.SignInAsync("I100001")), MenuItemType.Settings);
            var gears = settings.FindByName<AnimationView>("animationView");
            var signout = ((Grid)settings.Content).Children.OfType<Button>().Single(b => b.Text == "Signout");
            Task TapGearsThrice() => Handset.RunAsync(() => { gears.SendClick(); gears.SendClick(); gears.SendClick(); });
            var stored = await SecureStorage.GetAsync("Developer");
            try
            {
                var developer = AccountStore.Default.Developer;
                // The first round sets the flag to the opposite of its current value, and the
                // second sets it back, so each direction is checked once.
                foreach (var expected in new[] { !developer, developer })
                {
                    // The log index is taken before tapping, so the waits below only match lines
                    // from this round.
                    var from = Handset.Log.Count;
                    await TapGearsThrice();
                    await PhoneFixture.Tap(signout);
                    // The flag is stored as bool.ToString, "True" or "False".
                    Assert.Equal(expected.ToString(), await SecureStorage.GetAsync("Developer"));
                    await Handset.WaitForLogAsync(l => l == "speech: " + (expected ? "You're a great puzzle player!" : "No longer a developer"), from);
                    await Handset.WaitForLogAsync(l => l.StartsWith("vibration: "), from);
                    // While the gears count, Signout toggles the flag and stays on the settings
                    // page instead of signing out.
                    Assert.IsType<SettingsPage>(await Handset.RunAsync(() => Handset.VisiblePage));
                }

                await TapGearsThrice();
                // Three taps followed by 3 s of quiet, then Signout signs out as usual.
                await Task.Delay(3000); // the count resets after 2 s without taps
                await PhoneFixture.Tap(signout);
                await Handset.WaitForPageAsync<LoginPage>();
            }
            finally
            {
                // The stored flag is put back even though the two rounds should have restored it.
                await RestoreDeveloperAsync(stored);
            }
        }
    }
}
