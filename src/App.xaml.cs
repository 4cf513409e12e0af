/*
 * Boots the app. The constructor loads the XAML, registers the data service with
 * DependencyService, sets the MonkeyCache barrel's ApplicationId and shows a splash page. OnStart
 * then starts App Center and swaps the splash for the main page or the login page, based on the
 * stored HasAccount flag. Moving to the background and resuming are each logged as analytics
 * events.
 */
using NorvoTro.Services;
using NorvoTro.Views;
using NorvoTro.Extensions;

using MonkeyCache.LiteDB;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NorvoTro.Models;

namespace NorvoTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Key in Application.Properties that holds the account flag read and written by
        /// HasAccount.
        /// </summary>
        private const string AccountKey = "HasAccount";
        public int OnAuthError { get; private set; }

        public App()
        {
            InitializeComponent();

            DependencyService.Register<TorsavexDataService>();

            // Sets the MonkeyCache storage name; it must be set before the barrel is first used.
            Barrel.ApplicationId = "norvotro-v2";

            MainPage = new SplashPage();
        }

        protected override void OnStart()
        {
            AppCenter.Start("ios=YOUR_IOS_APP_SECRET;uwp=YOUR_UWP_APP_SECRET;android=YOUR_ANDROID_APP_SECRET",
           typeof(Analytics), typeof(Crashes));

            Device.BeginInvokeOnMainThread(() =>
            {
                // The choice is made on the main thread because MainPage changes the visible UI;
                // with no stored flag the user lands on LoginPage.
                MainPage = HasAccount
                    ? (Page)new MainPage()
                    : new LoginPage();
            });
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            Analytics.TrackEvent("Application to background");
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            Analytics.TrackEvent("Application resumes");
        }

        public static bool HasAccount
        {
            get
            {
                // Gives false when the key is missing. Otherwise it gives the stored value cast to
                // bool.
                return Application.Current.Properties.ContainsKey(AccountKey)
                    && Application.Current.Properties.TryGetValue(AccountKey, out var hasAccount)
                    && (bool)hasAccount;
            }
            set
            {
                Application.Current.Properties.AddOrUpdate(AccountKey, value);
            }
        }
    }
}
