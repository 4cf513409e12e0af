using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;

using NorvoTro.Models;
using NorvoTro.Authentication;
using NorvoTro.Services;

using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;

using Account = NorvoTro.Models.Account;
using AccountStore = NorvoTro.Authentication.AccountStore;

namespace NorvoTro.Views
{
    public partial class LoginPage : ContentPage
    {
        /// Initialize Login page and make event to let server know it was opened
        public LoginPage()
        {
            InitializeComponent();
            Analytics.TrackEvent("Login page created");
        }
        /// When the page appears make animation what will see the Button appear with a spring and fade to look a bit more cool.
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Setting the login button it's scale and opacity and changing to be visible
            LoginButton.Scale = 0;
            LoginButton.Opacity = 0;
            LoginButton.IsVisible = true;
            // Display the button with the spring animation and the fade animation then do both at the same time so it does the spring fade simutaniously
            var animateSpring = LoginButton.ScaleTo(1, 500, Easing.SpringIn);
            var animateFade = LoginButton.FadeTo(1, 500);
            // Both animations last 500 ms and run together, so the spring and the fade finish at
            // the same moment.
            await Task.WhenAll(animateSpring, animateFade);
        }
        /// When the login button is clicked fade out and play the login function
        private async void Login_Clicked(object sender, EventArgs e)
        {
            // The fade must finish before the sign-in opens, so the button is hidden while the
            // browser is showing.
            await LoginButton.FadeTo(0, 250);
            ShowLoginscreen();
        }
        /// Make the oauth 2 web login page open and ask parameters needed. Then set everything up to be opened
        private void ShowLoginscreen()
        {
            // Initialize OAuth Authenticator
            var authenticator = new ProofKeyOAuth2Authenticator(
                    AuthenticationSettings.ClientId,
                    AuthenticationSettings.ClientSecret,
                    string.Join(" ", AuthenticationSettings.Scopes),
                    new Uri("https://identity.torsavex.example/connect/authorize"),
                    new Uri(AuthenticationSettings.RedirectUri),
                    new Uri("https://identity.torsavex.example/connect/token"),
                    null,
                    true);
            // Set global Authenticator
            AuthenticationState.Authenticator = authenticator;
            // Initialize Presenter
            var presenter = new OAuthLoginPresenter();
            // Subscribing before Login ensures the completion event cannot be missed.
            presenter.Completed += OnAuthCompleted;
            presenter.Login(authenticator);
        }
        /// When the login popup as completed check if it was succesful then get the persons username from the API, save the account information and set the the mainpage.
        private async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            Analytics.TrackEvent("Authentication completed", new Dictionary<string, string>()
             {
                 { "Success", e.IsAuthenticated.ToString() },
             });

            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                // The handler is removed again so a later sign-in, which attaches it afresh, does
                // not run it twice. This only applies when the sender is an OAuth2Authenticator.
                authenticator.Completed -= OnAuthCompleted;
            }

            // The handler runs once per sign-in, whether or not it succeeded; a cancelled or
            // failed sign-in leaves the page as it is, with the button faded out, until it appears
            // again.
            if (e.IsAuthenticated)
            {
                // If the user is authenticated, check their username
                var account = Account.FromProperties(e.Account.Properties);
                var person = await TorsavexClient.Default.GetAuthenticatedAsync<Person>("people/me", account.AccessToken);
                // The account is keyed by the person's id joined with the school domain, and the
                // same value becomes the analytics user id.
                account.Username = person.Id + "@torsavex.example";
                // Save the account
                await AccountStore.Default.SaveAccount(account);
                AppCenter.SetUserId(account.Username);
                // Set the main page
                Application.Current.MainPage = new MainPage();
            }
        }
    }
}
