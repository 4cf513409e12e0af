/*
 * Person page state. Both constructors keep the id, and the one given a Person shows it at once.
 * LoadDetailsCommand fetches the person by that id and replaces Person and Title, so it also
 * refreshes a person that was passed in whole.
 */
using System;
using Microsoft.AppCenter.Crashes;
using NorvoTro.Models;
using Xamarin.Forms;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// A person given whole, or loaded by id with LoadDetailsCommand; a failed load shows its
    /// message as the title.
    /// </summary>
    public class PersonViewModel : BaseViewModel
    {
        private readonly string id;

        public PersonViewModel(string id)
        {
            this.id = id;
            LoadDetailsCommand = new Command(async () =>
            {
                try
                {
                    Person = await DataStore.GetPerson(this.id);
                    Title = Person?.DisplayName;
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    // On failure Person keeps its previous value, and only the title changes.
                    Title = e.Message;
                }
            });
        }

        /// <summary>
        /// person must not be null, because its Id is read in the call to the other constructor.
        /// </summary>
        public PersonViewModel(Person person) : this(person.Id)
        {
            Person = person;
            Title = person.DisplayName;
        }

        public Command LoadDetailsCommand { get; }

        Person person;
        public Person Person
        {
            get { return person; }
            set { SetProperty(ref person, value); }
        }

        bool showInzet;
        public bool ShowInzet
        {
            get { return showInzet; }
            set { SetProperty(ref showInzet, value); }
        }
    }
}
