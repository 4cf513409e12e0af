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
        /// Set in the constructor and cleared as the first OnAppearing begins, so the role check and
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
                // Cleared before the lookup, even when it throws, so a failed check leaves the
                // base menu and is not retried, and an appearance during the lookup adds nothing.
                shouldCheckAccess = false;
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
