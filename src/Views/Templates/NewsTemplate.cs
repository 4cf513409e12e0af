using System.Net;
using NorvoTro.Models;

namespace NorvoTro.Views.Templates
{
    /// <summary>
    /// Renders a news item as an HTML page: title, author and date, image and content. The content
    /// is HTML already; the other text is encoded.
    /// </summary>
    public class NewsTemplate
    {
        public NewsItem Model { get; set; }

        public string GenerateString()
        {
            var image = string.IsNullOrEmpty(Model.Image)
                ? ""
                : $"<img src=\"{WebUtility.HtmlEncode(Model.Image)}\" style=\"width:100%\" />";

            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\" />" +
                   "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\" />" +
                   "<style>body{font-family:sans-serif;margin:10px}h1{color:#663366}.sub{color:gray}</style></head><body>" +
                   $"<h1>{WebUtility.HtmlEncode(Model.Title)}</h1>" +
                   $"<p class=\"sub\">{WebUtility.HtmlEncode(Model.SubTitle)}</p>" +
                   image +
                   $"<div>{Model.Content}</div>" +
                   "</body></html>";
        }
    }
}
