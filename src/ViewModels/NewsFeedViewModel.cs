/*
 * Loads the feed at the given URL through the data service's fifteen-minute cache and hands its
 * items to ListViewModel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorvoTro.Models;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// One news feed; the feed's title becomes the page title.
    /// </summary>
    public class NewsFeedViewModel : ListViewModel<NewsItem>
    {
        private readonly string url;

        public NewsFeedViewModel(string url)
        {
            this.url = url;
        }

        protected override async Task<IEnumerable<NewsItem>> GetItems(bool forceRefresh)
        {
            var feed = await DataStore.GetCachedAuthenticated<NewsFeed>(url, TimeSpan.FromMinutes(15), forceRefresh);
            // A null feed clears the title and returns null, and ListViewModel shows that as "No
            // news found".
            Title = feed?.Title;
            return feed?.Items;
        }

        protected override string EmptyMessage => "No news found";
    }
}
