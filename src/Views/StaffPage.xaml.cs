/*
 * Shows a bindable list of Person items from a view model. Items load once when the page first
 * appears and again on pull-to-refresh. Tapping an item opens a PersonPage for it. The list is
 * filtered when the search button is pressed, or 600 ms after typing stops.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using NorvoTro.Models;
using NorvoTro.ViewModels;
using Microsoft.AppCenter.Analytics;

namespace NorvoTro.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(true)]
    public partial class StaffPage : ContentPage
    {
        StaffViewModel viewModel;

        /// <summary>
        /// Holds the pending filter delay. Each text change swaps in a fresh source and cancels the
        /// previous one.
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();
        /// <summary>
        /// Cleared after the first appearance, so returning from a PersonPage does not reload the
        /// list.
        /// </summary>
        bool loadOnAppear = true;

        public StaffPage()
        {
            InitializeComponent();
            viewModel = new StaffViewModel { IsBusy = false, Title = "Employees" };
            BindingContext = viewModel;
            ItemsListView.RefreshCommand = viewModel.LoadItems;
            ItemsListView.IsPullToRefreshEnabled = true;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (loadOnAppear) viewModel.LoadItems.Execute(null);
            loadOnAppear = false;
        }

        public ICommand RefreshCommand
        {
            get { return new Command(() => viewModel.LoadItems.Execute(null)); }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var person = args.SelectedItem as Person;
            if (person == null) return;

            await Navigation.PushAsync(new PersonPage(person));

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        private void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            viewModel.FilterUsers();
            SearchBar.Unfocus();
        }

        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing at 0 ms and again at 300 ms cancels the first delay, so filtering runs once,
            // at 900 ms.
            Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();
            // Cancelled delays skip the continuation. The filter runs on the synchronization
            // context that raised the event.
            Task.Delay(TimeSpan.FromMilliseconds(600), throttleCts.Token)
                .ContinueWith(t => viewModel.FilterUsers(),
                            CancellationToken.None,
                            TaskContinuationOptions.OnlyOnRanToCompletion,
                            TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
