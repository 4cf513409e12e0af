using System;
using System.Threading;
using System.Threading.Tasks;
using NorvoTro.Authentication;
using NorvoTro.Services;
using NorvoTro.ViewModels;
using MonkeyCache.LiteDB;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorvoTro.Views
{
    /// <summary>
    ///     A settings page view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// The CancellationTokenSource for the animation
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();

        /// <summary>
        /// A click counter
        /// </summary>
        int cacheClickCount = 0;

        /// <summary>
        ///     A settings view model.
        /// </summary>
        private SettingsViewModel viewModel;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsPage" /> class.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new SettingsViewModel();
        }

        /// <summary>
        ///     Signout clicked.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     Event information.
        /// </param>
        async void Signout_Clicked(object sender, EventArgs e)
        {
            // Three or more taps on the animation within the quiet window turn the Signout button
            // into the developer-mode toggle instead of signing out.
            if (cacheClickCount > 2)
            {
                try
                {
                    // This is an assignment, not a comparison: it flips the Developer flag and
                    // branches on its new value.
                    if (AccountStore.Default.Developer = !AccountStore.Default.Developer)
                    {
                        await TextToSpeech.SpeakAsync("You're a great puzzle player!");
                    }
                    else
                    {
                        await TextToSpeech.SpeakAsync("No longer a developer");
                    }
                    Vibration.Vibrate();
                }
                catch (Exception) { }
            }
            else
            {
                Analytics.TrackEvent("Logout pressed");
                // Stored account, cached data and the client token are all cleared before the
                // login page replaces this one.
                AccountStore.Default.Clear();
                Barrel.Current.EmptyAll();
                TorsavexClient.Default.SetAccessToken(null);
                Application.Current.MainPage = new LoginPage();
            }
        }

        /// <summary>
        ///     Clear cache clicked.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     Event information.
        /// </param>
        void ClearCache_Clicked(object sender, EventArgs e)
        {
            Barrel.Current.EmptyAll();
            // Setting IsBusy to false turns off looping of the bound gears animation.
            viewModel.IsBusy = false;
            Analytics.TrackEvent("Cache cleared");
        }

        /// <summary>
        /// The click method to give the animation throttle counter.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     Event information.
        /// </param>
        private void Animation_Clicked(object sender, EventArgs e)
        {
            cacheClickCount++;
            
            // Swap in a fresh source before cancelling the old one, so the pending delay from the
            // previous tap is cancelled and only the newest tap's delay can still reset the
            // counter.
            Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();

            // The count resets to zero only after 2000 ms with no further tap on the animation;
            // cancelled delays skip the continuation because of OnlyOnRanToCompletion, and running
            // it on the UI context keeps the reset on the same thread as the increments.
            Task.Delay(TimeSpan.FromMilliseconds(2000), throttleCts.Token) // fire after x ms produce guiet 
                .ContinueWith(task =>
                {
                    cacheClickCount = 0;
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
