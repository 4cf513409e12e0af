/*
 * News article model. SubTitle joins the publication time as dd-MM-yyyy HH:mm with the author, and
 * Thumb falls back to the full image when no thumbnail is set.
 */
using System;

namespace NorvoTro.Models
{

    public class NewsItem
    {
        public string Id { get; set; }

        public Uri Url { get; set; }

        public DateTime PubDate { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }
        
        public string Image { get; set; }
        
        public string Thumbnail { get; set; }

        public Uri Link { get; set; }

        public string Content { get; set; }

        public string SubTitle => $"{PubDate.ToString("dd-MM-yyyy HH:mm")} - {Author}";

        public string Thumb => Thumbnail ?? Image;
    }
}
