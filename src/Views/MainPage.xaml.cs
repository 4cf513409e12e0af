/*
 * Hosts the app's side menu and swaps the detail area to the page chosen from it. Each menu id's
 * page is built on first use and kept in a dictionary, so going back to a menu item shows the same
 * page instance again. The first time the page appears, it loads the stored account before the App
 * Center user id is set, and both appearing and navigating send Analytics events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using NorvoTro.Authentication;
using NorvoTro.Models;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorvoTro.Views
{
    [DesignTimeVisible(true)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Maps a menu id to its cached NavigationPage. Entries are only added, never removed, so
        /// each id's page and its navigation stack last for this page's lifetime.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();
        /// <summary>
        /// Makes only the first OnAppearing load the account, because later appearances skip the
        /// block.
        /// </summary>
        bool initialLoad = true;

        public MainPage()
        {
            InitializeComponent();
            MasterBehavior = MasterBehavior.SplitOnLandscape;
            // Seeds the cache with the detail page declared in XAML under IdCard, so that id
            // reuses it instead of building a new IdCardPage. The cast throws if that detail is
            // not a NavigationPage.
            MenuPages.Add((int)MenuItemType.IdCard, (NavigationPage)Detail);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (initialLoad)
            {
                // Awaiting Load first means Username is read only after the stored account has
                // been loaded.
                await AccountStore.Default.Load();
                AppCenter.SetUserId(AccountStore.Default.Username);
                initialLoad = false;
            }
            Analytics.TrackEvent("Mainpage appeared");
        }

        public async Task NavigateFromMenu(int id)
        {
            // An id with no named MenuItemType member is logged as its number, so 42 is logged as
            // "42".
            Analytics.TrackEvent("Navigating to page", new Dictionary<string, string>() { { "Page", ((MenuItemType)id).ToString() } });
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case (int)MenuItemType.Account:
                        MenuPages.Add(id, new NavigationPage(new PersonPage("me")));
                        break;
                    case (int)MenuItemType.Announcements:
                        MenuPages.Add(id, new NavigationPage(new NewsFeedPage("TorsavexMededelingen")));
                        break;
                    case (int)MenuItemType.AnnouncementsEmployees:
                        MenuPages.Add(id, new NavigationPage(new NewsFeedPage("TorsavexMedewerkersplein")));
                        break;
                    case (int)MenuItemType.Canvas:
                        MenuPages.Add(id, new NavigationPage(new CanvasCoursesPage()));
                        break;
                    case (int)MenuItemType.Employees:
                        MenuPages.Add(id, new NavigationPage(new StaffPage()));
                        break;
                    case (int)MenuItemType.HelloTalent:
                        MenuPages.Add(id, new NavigationPage(new HelloTalentPage(false)));
                        break;
                    case (int)MenuItemType.IdCard:
                        MenuPages.Add(id, new NavigationPage(new IdCardPage()));
                        break;
                    case (int)MenuItemType.News:
                        MenuPages.Add(id, new NavigationPage(new NewsFeedPage("Torsavex")));
                        break;
                    case (int)MenuItemType.Planning:
                        MenuPages.Add(id, new NavigationPage(new PlanningPage("me", "")));
                        break;
                    case (int)MenuItemType.Schedule:
                        MenuPages.Add(id, new NavigationPage(new SchedulePage()));
                        break;
                    case (int)MenuItemType.Settings:
                        MenuPages.Add(id, new NavigationPage(new SettingsPage()));
                        break;
                    // Any other id gets an EmptyPage built with that id, and it is cached like the
                    // named pages.
                    default:
                        MenuPages.Add(id, new NavigationPage(new EmptyPage(id)));
                        break;
                }
            }

            var newPage = MenuPages[id];

            // Detail is assigned only when it changes, so choosing the page already shown leaves
            // it as it is.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;
            }

            // On Android this 100 ms wait comes after the detail swap and before the menu is
            // closed.
            if (Device.RuntimePlatform == Device.Android)
                await Task.Delay(100);

            // The menu is closed after choosing a page, unless the platform shows it split beside
            // the page (SplitOnLandscape on a tablet in landscape), where it cannot be closed.
            if (CanChangeIsPresented)
            {
                IsPresented = false;
            }
        }

    }
}
