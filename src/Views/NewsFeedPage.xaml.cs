/*
 * Shows a Xamarin.Forms list of news items from one named feed, backed by a view model built from
 * that feed's path. The constructor binds the page to the view model and wires pull-to-refresh to
 * the same load command that OnAppearing runs. Selecting an item opens a browser page for it, logs
 * an analytics event and then clears the selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using NorvoTro.Models;
using NorvoTro.Services;
using NorvoTro.ViewModels;
using NorvoTro.Views;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using System.Linq;

namespace NorvoTro.Views
{
    [DesignTimeVisible(true)]
    public partial class NewsFeedPage : ContentPage
    {
        NewsFeedViewModel viewModel;
        /// <summary>
        /// True until the first OnAppearing, so the first appearance loads even if items exist;
        /// later appearances reload only when the list is empty.
        /// </summary>
        private bool loadOnAppear;

        public NewsFeedPage(string type = "Torsavex")
        {
            this.loadOnAppear = true;
            InitializeComponent();

            // Each page fetches at most 15 items from the feed named by type, e.g.
            // "newsfeeds/Torsavex/?items=15".
            BindingContext = this.viewModel = new NewsFeedViewModel($"newsfeeds/{type}/?items=15")
            {
                IsBusy = false,
                Title = "Loading"
            };
            ItemsListView.RefreshCommand = viewModel.LoadItems;
            ItemsListView.IsPullToRefreshEnabled = true;
            Analytics.TrackEvent("NewsFeed opened", new Dictionary<string, string> { { "Feed", type } });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (loadOnAppear || viewModel.Items.Count() == 0)
            {
                viewModel.LoadItems.Execute(null);
            }

            loadOnAppear = false;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as NewsItem;
            // Clearing SelectedItem below raises this handler again with a null item, and this
            // check ends that second call.
            if (item == null)
                return;

            await Navigation.PushAsync(new BrowserPage(item));
            Analytics.TrackEvent("NewsItem clicked", new Dictionary<string, string> { { "Title", item.Title } });

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }
    }
}
