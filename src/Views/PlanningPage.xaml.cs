/*
 * Shows a user's planning list through a PlanningViewModel, loading items only on the first
 * appearance and clearing each selection so rows act as taps.
 */
using System.ComponentModel;
using Lottie.Forms;
using NorvoTro.Models;
using NorvoTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorvoTro.Views
{
    [DesignTimeVisible(true)]
    public partial class PlanningPage : ContentPage
    {
        /// <summary>
        /// Starts true so the first OnAppearing loads items; cleared afterwards so returning to the
        /// page keeps the list without reloading.
        /// </summary>
        bool loadOnAppear = true;
        PlanningViewModel viewModel;
        public PlanningPage(string user = "me", string title="")
        {
            InitializeComponent();
            this.BindingContext = viewModel = new PlanningViewModel(user);
            // For example, user "team" with an empty title gives "Planning team".
            if (user == "me")
                Title = "Personal planning";
            else if (!string.IsNullOrEmpty(title))
                Title = title;
            else
                Title = "Planning " + user;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if(loadOnAppear)
                viewModel.LoadItems.Execute(null);
            loadOnAppear = false;
        }
        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection removes the row highlight, so tapping the same row again
            // raises this event again.
            PlanningListView.SelectedItem = null;
        }
    }
}
