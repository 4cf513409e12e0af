/*
 * Code-behind for a people-search page: pressing the search button runs the view model's load
 * command, and tapping a listed profile opens that person's profile page in the system browser.
 */
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorvoTro.Models;
using NorvoTro.ViewModels;

namespace NorvoTro.Views
{
    [DesignTimeVisible(true)]
    public partial class HelloTalentPage : ContentPage
    {
        /// <summary>
        /// Kept in a field as well as in BindingContext so the search handler can reach the command
        /// without casting.
        /// </summary>
        SharepointSearchViewModel viewModel;

        public HelloTalentPage(bool includeStudents = false)
        {
            InitializeComponent();

            BindingContext = viewModel = new SharepointSearchViewModel(includeStudents: includeStudents);
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is SpProfile item)
            {
                // Clearing the selection lets the same row be tapped again. It also re-raises this
                // event with null, which the type check above ignores.
                PeopleListView.SelectedItem = null;


                // The profile address is built from the username alone.
                await Browser.OpenAsync($"https://profiles.example/hellotalent/Profile/{item.Username}", new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                    PreferredToolbarColor = System.Drawing.Color.FromArgb(102, 51, 102)
                });
            }
        }

        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
        }

        void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            // Loading starts only when the search button is pressed, not on each keystroke.
            viewModel.LoadItems.Execute(null);
        }
    }
}
