/*
 * News feed model: an identifier, a source URL, a title and its items.
 */
using System;
using System.Collections.Generic;

namespace NorvoTro.Models
{
    public class NewsFeed
    {
        public string Id { get; set; }

        public Uri Url { get; set; }

        public string Title { get; set; }

        public IEnumerable<NewsItem> Items { get; set; }
    }
}
