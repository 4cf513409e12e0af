using NorvoTro.Models;
using NorvoTro.Views.Templates;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace NorvoTro.Views
{
    public class BrowserPage : ContentPage
    {
        /// <summary>
        /// False until the first page load finishes; navigations before that are the page's own
        /// content loading.
        /// </summary>
        bool InitialLoaded = false;

        private WebView webview;

        public BrowserPage()
        {
            Content = webview = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.LightGray
            };

            // Open external webpages in InAppBrowser
            webview.Navigated += (sender, e) =>
            {
                // Any completed navigation, including the first load, flips this, so later
                // navigations are treated as user taps.
                InitialLoaded = true;
            };

            // Once loaded, every navigation is cancelled and the URL goes to the system browser,
            // so the WebView never leaves its initial content.
            webview.Navigating += async (sender, e) =>
            {
                // WebViews do not have a way to specify HTML anchors open either in the
                // same or open in a new window. This means any links a user clicks in HTML
                // content loaded in a WebView (with LoadHtmlString) will open in this same
                // WebView, even if that WebView is now on a portion of the user's screen.

                // Thus, to emulate anchors with 'target=“_blank”' attributes, you can
                // 1) cancel the "Navigating" event
                // 2) Get the target URL from the e.Url property
                // 3) Launch that URL in a new WebView or new instance of Safari / Chrome.

                if (InitialLoaded)
                {
                    // Cancel the event
                    e.Cancel = true;

                    // Get the URL that user clicked on
                    var uri = e.Url;

                    // Launch that URL in system browser (not WebView)
                    await Browser.OpenAsync(uri, new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                        TitleMode = BrowserTitleMode.Show,
                        PreferredToolbarColor = Color.FromHex("#663366")
                    });
                }
            };
        }

        public BrowserPage(Uri uri) : this()
        {
            webview.Source = uri;
        }

        public BrowserPage(string html, string baseUrl = "") : this()
        {
            // An empty base URL becomes null, so relative links in the HTML have no base to
            // resolve against.
            webview.Source = new HtmlWebViewSource()
            {
                Html = html,
                BaseUrl = !string.IsNullOrEmpty(baseUrl) ? baseUrl : null
            };
        }

        /// <summary>
        /// Renders the news item through NewsTemplate into HTML; the title becomes the page title.
        /// </summary>
        public BrowserPage(NewsItem newsItem) : this()
        {
            this.Title = newsItem.Title;

            var content = new NewsTemplate
            {
                Model = newsItem
            }.GenerateString();

            // The fixed base URL lets relative links and images in the article resolve against the
            // news endpoint.
            webview.Source = new HtmlWebViewSource()
            {
                Html = content,
                BaseUrl = "https://api.campus.example/news/"
            };
        }
    }
}
