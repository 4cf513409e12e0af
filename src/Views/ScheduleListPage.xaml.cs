/*
 * Code-behind for a page that lists schedules of one kind. It loads the list once, on first
 * appearance, and opens a schedule page for a tapped item. It re-filters the autocomplete list
 * straight away when search is pressed, or 600 ms after typing stops.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorvoTro.Models;
using NorvoTro.ViewModels;

namespace NorvoTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(true)]
    public partial class ScheduleListPage : ContentPage
    {
        private ScheduleListViewModel viewModel;
        private bool shouldLoad;
        /// <summary>
        /// Token source for the pending typing delay. Each text change replaces it.
        /// </summary>
        private CancellationTokenSource throttleCts = new CancellationTokenSource();

        public ScheduleListPage(ScheduleKind kind)
        {
            shouldLoad = true;

            InitializeComponent();

            BindingContext = viewModel = new ScheduleListViewModel(kind);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (shouldLoad)
            {
                viewModel.LoadItems.Execute(null);
            }

            // Cleared after the first appearance, so coming back from a pushed SchedulePage does
            // not reload the list.
            shouldLoad = false;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (!(args.SelectedItem is ScheduleAutoComplete item))
                return;

            await Navigation.PushAsync(new SchedulePage($"schedule/{item.Kind}/{item.Name}"));

            // Manually deselect item
            ItemListView.SelectedItem = null;
        }

        private void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            viewModel.FilterAutocomplete();
            SearchBar.Unfocus();
        }

        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Swapping in a fresh source and cancelling the old one drops the previous pending
            // filter. For example, typing "ab" quickly filters once, 600 ms after "b".
            Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();
            // Cancelled delays skip the continuation. A completed delay filters on the UI
            // synchronization context.
            Task.Delay(TimeSpan.FromMilliseconds(600), throttleCts.Token)
                .ContinueWith(
                    _ => viewModel.FilterAutocomplete(),
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext()
                );
        }
    }
}
