// One stand-in phone and one stand-in server for the whole test run: the Forms platform,
// Application.Current and DependencyService are process-wide.
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using MonkeyCache.LiteDB;
using NorvoTro.Authentication;
using NorvoTro.Phone;
using NorvoTro.Server;
using NorvoTro.Services;
using NorvoTro.Views;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorvoTro.Tests
{
    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture> { }

    public class PhoneFixture : IAsyncLifetime
    {
        public WebApplication Server { get; private set; }

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("norvotro-tests").FullName);
            Server = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await Server.StartAsync();
            Environment.SetEnvironmentVariable("TORSAVEX_SERVER", Server.Urls.First() + "/");
            Handset.Init();
        }

        public async Task DisposeAsync()
        {
            Handset.Stop();
            await Server.StopAsync();
        }

        /// <summary>
        /// Signs out as Settings does and starts the app again: its first page is LoginPage.
        /// </summary>
        public async Task<LoginPage> StartSignedOutAsync()
        {
            if (Handset.Current != null)
                await Handset.RunAsync(() =>
                {
                    AccountStore.Default.Clear();
                    Barrel.Current.EmptyAll();
                    TorsavexClient.Default.SetAccessToken(null);
                });
            Handset.Start();
            return await Handset.WaitForPageAsync<LoginPage>();
        }

        /// <summary>
        /// Taps the login button and lets the browser and the URL-scheme callback finish the sign-in.
        /// </summary>
        public async Task<MainPage> SignInAsync(string personId = "I100001")
        {
            Server.Configuration["SignInPerson"] = personId;
            var login = await StartSignedOutAsync();
            await Tap(login.FindByName<Button>("LoginButton"));
            await Handset.WaitForPageAsync<IdCardPage>();
            return await Handset.RunAsync(() => (MainPage)Application.Current.MainPage);
        }

        /// <summary>
        /// What a new process has: no account in memory, no token in the client.
        /// </summary>
        public Task ForgetInMemoryAsync() => Handset.RunAsync(() =>
        {
            foreach (var name in new[] { "account", "isInitialized", "roles" })
            {
                var field = typeof(AccountStore).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                field.SetValue(AccountStore.Default, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            TorsavexClient.Default.SetAccessToken(null);
        });

        public static Task Tap(Button button) => Handset.RunAsync(() => button.SendClicked());
    }
}
