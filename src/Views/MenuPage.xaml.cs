using NorvoTro.Authentication;
using NorvoTro.Models;
using NorvoTro.ViewModels;
using System;
using System.Linq;
using Xamarin.Essentials;
using System.Net.Http;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorvoTro.Views
{
    [DesignTimeVisible(true)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Set in the constructor and cleared after the first OnAppearing, so the role check and
        /// the two inserts run once per page instance; running them again would insert duplicate
        /// entries.
        /// </summary>
        private bool shouldCheckAccess;

        MenuViewModel viewModel;

        MainPage RootPage => Application.Current.MainPage as MainPage;

        public MenuPage()
        {
            shouldCheckAccess = true;
            InitializeComponent();

            BindingContext = viewModel = new MenuViewModel(new[]
            {
                HomeMenuItem.CreateForType(MenuItemType.IdCard),
                HomeMenuItem.CreateForType(MenuItemType.Schedule),
                HomeMenuItem.CreateForType(MenuItemType.Canvas),
                HomeMenuItem.CreateForType(MenuItemType.Employees),
                HomeMenuItem.CreateForType(MenuItemType.Announcements),
                HomeMenuItem.CreateForType(MenuItemType.News),                
                HomeMenuItem.CreateForType(MenuItemType.HelloTalent),
                HomeMenuItem.CreateForType(MenuItemType.Settings)
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (shouldCheckAccess)
            {
                try
                {
                    // A missing or unparsable "Developer" value counts as false, so only a stored
                    // "true" skips the role lookup.
                    var isDevModeSaved = bool.TryParse(await SecureStorage.GetAsync("Developer"), out bool isDevelopmentMode) ? isDevelopmentMode : false;
                    var isEmployee = isDevModeSaved ? true : await AccountStore.Default.IsInRole("medewerker");

                    if (isEmployee)
                    {
                        // Planning goes in before the last two entries (HelloTalent and Settings);
                        // this insert must come before the one at index 2, which would otherwise
                        // shift the count-based position.
                        viewModel.MenuItems.Insert(viewModel.MenuItems.Count() - 2, HomeMenuItem.CreateForType(MenuItemType.Planning));
                        viewModel.MenuItems.Insert(2, HomeMenuItem.CreateForType(MenuItemType.AnnouncementsEmployees));
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Cleared even when the lookup throws, so a failed check leaves the base menu
                    // and is not retried.
                    shouldCheckAccess = false;
                }
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Null arrives when the selection is cleared, and has no menu item to navigate to.
            if (args.SelectedItem == null)
                return;

            var id = (int)((HomeMenuItem)args.SelectedItem).Id;

            await RootPage.NavigateFromMenu(id);
        }
    }
}
