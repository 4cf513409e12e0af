using System;
using System.ComponentModel;
using NorvoTro.ViewModels;
using Xamarin.Forms;

namespace NorvoTro.Views
{
    [DesignTimeVisible(true)]
    public partial class IdCardPage : ContentPage
    {
        IdCardViewModel viewModel;
        bool continueTimer = true;
        int timerRun;

        public IdCardPage()
        {
            InitializeComponent();
            // The XAML bindings read this same view model instance.
            BindingContext = viewModel = new IdCardViewModel();

            if (DesignMode.IsDesignModeEnabled)
            {
                viewModel.Name = "Test Student";
                viewModel.EmployeeId = "1234567";
                viewModel.UserId = "I123456@school.example";
                viewModel.Mail = "test.user@school.example";
                viewModel.Time = "88:88:88";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-armed on each appearance so returning to the page restarts the clock; a new timer
            // is started every time, and one started before a quick disappear/reappear stops at
            // its next tick.
            continueTimer = true;
            var run = ++timerRun;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                viewModel.UpdateClock();

                // Returning false stops the timer, so the tick after OnDisappearing is the last.
                return continueTimer && run == timerRun;
            });
            viewModel.LoadDetails.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            continueTimer = false;
        }
    }
}
