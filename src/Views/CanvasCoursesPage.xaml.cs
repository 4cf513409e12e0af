/*
 * Binds the page to a course view model, loads the courses on the first appearance only, and opens
 * a tapped course's link in the system browser.
 */
using NorvoTro.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorvoTro.Models;
using Xamarin.Essentials;
using System.Drawing;

namespace NorvoTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CanvasCoursesPage : ContentPage {
        private CanvasCoursesViewModel viewModel;
        /// <summary>
        /// Starts true and is cleared after the first OnAppearing, so returning to the page keeps
        /// the list without reloading.
        /// </summary>
        private bool loadOnAppear;

        public CanvasCoursesPage() {
            loadOnAppear = true;
            InitializeComponent();

            viewModel = new CanvasCoursesViewModel() { Title = "Your canvas courses" };
            BindingContext = viewModel;
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            if (loadOnAppear) {
                viewModel.LoadItems.Execute(null);
            }
            loadOnAppear = false;
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args) {
            if (!(args.SelectedItem is CanvasCourse course)) return;

            // Clearing the selection lets the same course be tapped again; the null this raises
            // fails the type check above and returns.
            CanvasListView.SelectedItem = null;

            await Browser.OpenAsync(course.Link, new BrowserLaunchOptions {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show,
                PreferredToolbarColor = System.Drawing.Color.FromArgb(0x66, 0x33, 0x66)
            });

        }
    }
}
