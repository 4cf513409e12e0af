/*
 * Base class for the view models. Setters go through SetProperty, which stores a changed value and
 * raises PropertyChanged with the calling property's name. IsBusy also announces NotBusy, so
 * bindings to the inverse update too. DataStore is looked up through DependencyService every time
 * it is read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NorvoTro.Services;
using Xamarin.Forms;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// Title, busy state and change notification shared by every view model.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The data service that App registers.
        /// </summary>
        public IDataService DataStore => DependencyService.Get<IDataService>();

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // NotBusy has no backing field, so its change is raised here and only when IsBusy
                // really changes.
                if (SetProperty(ref isBusy, value))
                    OnPropertyChanged(nameof(NotBusy));
            }
        }

        public bool NotBusy => !IsBusy;

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // An equal value returns false and raises no event, so setting the same value twice
            // notifies only once.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
