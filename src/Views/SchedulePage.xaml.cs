/*
 * Shows a schedule list for a URL (defaulting to "schedule/me"), backed by a ScheduleViewModel.
 * The constructor wires pull-to-refresh to the view model's load command and logs an analytics
 * event. Appearing loads items the first time or when the list is empty. Tapping a lesson opens
 * its detail page.
 */
using NorvoTro.Models;
using NorvoTro.ViewModels;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace NorvoTro.Views {
    [DesignTimeVisible(true)]
    public partial class SchedulePage : ContentPage {
        private ScheduleViewModel viewModel;
        /// <summary>
        /// Set in the constructor so the first OnAppearing always loads; after that, items reload
        /// on appearing only when the list is empty.
        /// </summary>
        private bool loadOnAppear;

        public SchedulePage() : this("schedule/me") { }

        public SchedulePage(string url) {
            loadOnAppear = true;
            InitializeComponent();
            BindingContext = viewModel = new ScheduleViewModel(url);
            viewModel.IsBusy = false;
            ItemsListView.RefreshCommand = viewModel.LoadItems;
            ItemsListView.IsPullToRefreshEnabled = true;

            Analytics.TrackEvent("Schedule opened", new Dictionary<string, string> {{"Url", url}});
        }

        async void OpenOthers_Clicked(object sender, EventArgs e) {
            await Navigation.PushAsync(new ScheduleCategoryPage());
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            if (loadOnAppear || viewModel.Items.Count() == 0)
                viewModel.LoadItems.Execute(null);

            loadOnAppear = false;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args) {
            // Returns early for any selection that is not a Lesson, including the null raised when
            // the selection is cleared below.
            if (!(args.SelectedItem is Lesson item)) return;

            await Navigation.PushAsync(new LessonPage(new LessonViewModel(item)));

            //Deselect item
            ItemsListView.SelectedItem = null;
        }
    }
}
