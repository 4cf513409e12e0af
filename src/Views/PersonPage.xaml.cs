/*
 * Shows one person's details and actions. Each constructor builds a PersonViewModel, from an id or
 * from a ready Person, binds it to the page and logs an analytics event. When the page appears,
 * details load if the view model has no Person yet, and a one-time role check sets whether the
 * planning option shows. Buttons open the dialer or mail app, or push schedule and planning pages
 * keyed by the person's id.
 */
using NorvoTro.Authentication;
using NorvoTro.Models;
using NorvoTro.ViewModels;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorvoTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(true)]
    public partial class PersonPage : ContentPage
    {
        PersonViewModel viewModel;
        public PersonPage() : this(NorvoTro.Models.Person.Mock())
        {

        }

        public PersonPage(string id)
        {
            InitializeComponent();
            BindingContext = viewModel = new PersonViewModel(id);
            Analytics.TrackEvent("Person opened", new Dictionary<string, string>
            {
                { "User", id },
            });
        }

        /// <summary>
        /// Cleared after the first role check, so later appearances skip that await.
        /// </summary>
        bool loadRoles = true;

        public PersonPage(Person person)
        {
            InitializeComponent();

            viewModel = new PersonViewModel(person);
            BindingContext = viewModel;

            Analytics.TrackEvent("Person opened", new Dictionary<string, string>
            {
                { "User", person.Id },
            });
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Details are fetched only when no Person is present yet.
            if (viewModel.Person == null)
            {
                viewModel.LoadDetailsCommand.Execute(null);
            }

            if (loadRoles)
            {
                // Only users in the "medewerker" role get ShowInzet set to true.
                viewModel.ShowInzet = await AccountStore.Default.IsInRole("medewerker");
                loadRoles = false;
            }
        }

        private void Phone_Clicked(object sender, EventArgs e)
        {
            // Launch errors are swallowed so the page stays usable.
            try
            {
                Launcher.OpenAsync("tel:" + viewModel.Person.TelephoneNumber);
            }
            catch (Exception)
            { 
            }
        }

        private void Mail_Clicked(object sender, EventArgs e)
        {
            try
            {
                Launcher.OpenAsync("mailto:" + viewModel.Person.Mail);
            }
            catch (Exception)
            {
            }
        }

        private async void Schedule_Clicked(object sender, EventArgs e)
        {
            // Needs a loaded Person, because the schedule path is built from its id.
            await Navigation.PushAsync(new SchedulePage("schedule/user/" + viewModel.Person.Id));
        }

        private async void Inzet_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PlanningPage(viewModel.Person.Id, "Planning " + viewModel.Person.DisplayName));
        }
    }
}
