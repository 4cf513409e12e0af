using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// The state every list page binds: the loaded items, filtered by the search text, and either
    /// the list or the error message.
    /// </summary>
    public abstract class ListViewModel<T> : BaseViewModel
    {
        private List<T> loadedItems = new List<T>();

        public ObservableCollection<T> Items { get; } = new ObservableCollection<T>();

        /// <summary>
        /// Loads from the cache; a pull-to-refresh (IsRefreshing set by the list) asks the server.
        /// </summary>
        public Command LoadItems { get; }

        bool resultItems;
        public bool ResultItems
        {
            get { return resultItems; }
            set { SetProperty(ref resultItems, value); }
        }

        bool resultEmpty;
        public bool ResultEmpty
        {
            get { return resultEmpty; }
            set { SetProperty(ref resultEmpty, value); }
        }

        string errorMsg;
        public string ErrorMsg
        {
            get { return errorMsg; }
            set { SetProperty(ref errorMsg, value); }
        }

        bool isRefreshing;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { SetProperty(ref isRefreshing, value); }
        }

        string searchText;
        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }

        protected ListViewModel()
        {
            LoadItems = new Command(async () => await ExecuteLoadItems());
        }

        protected abstract Task<IEnumerable<T>> GetItems(bool forceRefresh);

        /// <summary>
        /// Whether an item matches the search text; without an override every item does.
        /// </summary>
        protected virtual bool Match(T item, string text) => true;

        protected virtual string EmptyMessage => "Nothing found";

        async Task ExecuteLoadItems()
        {
            var forceRefresh = IsRefreshing;
            IsBusy = !forceRefresh;
            try
            {
                loadedItems = (await GetItems(forceRefresh))?.ToList() ?? new List<T>();
                ErrorMsg = loadedItems.Any() ? null : EmptyMessage;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                loadedItems = new List<T>();
                ErrorMsg = e.Message;
            }
            finally
            {
                ShowItems();
                ResultItems = ErrorMsg == null;
                ResultEmpty = ErrorMsg != null;
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Shows the loaded items that match the search text; an empty text shows all.
        /// </summary>
        protected void ShowItems()
        {
            Items.Clear();
            Items.AddRange(loadedItems.Where(i => string.IsNullOrEmpty(SearchText) || Match(i, SearchText)));
        }
    }
}
