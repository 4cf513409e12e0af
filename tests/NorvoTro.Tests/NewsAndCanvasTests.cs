/*
 * Checks the Canvas course list and the news and announcement feeds. It covers what the lists show
 * after loading, how a course or an article is opened, and how the article's web view passes links
 * to the browser. It also covers how dates and the news HTML are formatted, and what a
 * pull-to-refresh or an unknown feed does. Page tests run on the Handset loop after PhoneFixture
 * signs in, and poll with Until. Effects that leave the app, such as opening the browser, are read
 * from Handset.Log from a recorded index onward. The two Theory tests build their models directly,
 * without signing in.
 */
using System.Globalization;
using MonkeyCache.LiteDB;
using Newtonsoft.Json;
using NorvoTro.Models;
using NorvoTro.Phone;
using NorvoTro.ViewModels;
using NorvoTro.Views;
using NorvoTro.Views.Templates;
using Xamarin.Forms;
using Xunit;

namespace NorvoTro.Tests
{
    /// <summary>
    /// Jobs 8 (Canvas courses) and 11 (news feeds and articles).
    /// </summary>
    [Collection("Phone")]
    public class NewsAndCanvasTests
    {
        private readonly PhoneFixture phone;

        public NewsAndCanvasTests(PhoneFixture phone) { this.phone = phone; }

        static async Task Until(Func<bool> condition)
        {
            // Polls on the handset every 20 ms and throws after 15 s.
            for (var deadline = DateTime.UtcNow.AddSeconds(15); !await Handset.RunAsync(condition); await Task.Delay(20))
                if (DateTime.UtcNow > deadline) throw new TimeoutException("condition not met");
        }

        static async Task<T> Open<T>(MenuItemType type) where T : Page
        {
            // Navigates as the menu would, by the item type's number, and waits for the page.
            await Handset.RunAsync(() => ((MainPage)Application.Current.MainPage).NavigateFromMenu((int)type));
            return await Handset.WaitForPageAsync<T>();
        }

        static ListViewModel<T> Model<T>(Page page) => (ListViewModel<T>)page.BindingContext;

        /// <summary>
        /// Raises Navigated as a finished load of the current source would, which is the point
        /// after which the page sends links to the browser.
        /// </summary>
        static void Loaded(WebView view) => ((IWebViewController)view).SendNavigated(
            new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, "about:blank", WebNavigationResult.Success));

        /// <summary>
        /// Raises Navigating for a tapped link and reports whether the page cancelled it. It also
        /// returns the log count from before the event, so the caller can wait for the browser line
        /// written after that point.
        /// </summary>
        static (bool cancelled, int from) TapLink(WebView view, string url)
        {
            var from = Handset.Log.Count;
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)view).SendNavigating(args);
            return (args.Cancel, from);
        }

        [Fact]
        public async Task CanvasShowsMyCoursesWithDatesAndATapOpensTheCourseInTheBrowser()
        {
            await phone.SignInAsync("I100001");
            var page = await Open<CanvasCoursesPage>(MenuItemType.Canvas);
            var list = page.FindByName<ListView>("CanvasListView");
            // The list only becomes visible once the courses are loaded.
            await Until(() => list.IsVisible);

            var courses = await Handset.RunAsync(() => Model<CanvasCourse>(page).Items.ToList());
            Assert.Equal(new[] { "Informatica 1A", "Project 1A" }, courses.Select(c => c.Name));
            // The second course has no start date, so its date text opens with the placeholder.
            Assert.StartsWith("No start date - ", courses[1].Dates);

            var from = Handset.Log.Count;
            await Handset.RunAsync(() => list.SelectedItem = courses[1]);
            // Selecting a course opens its Canvas URL in the device browser.
            await Handset.WaitForLogAsync(l => l == "browser: https://canvas.school.example/courses/102", from);
            // The selection is cleared afterwards, so the same course can be tapped again.
            Assert.Null(await Handset.RunAsync(() => list.SelectedItem));
        }

        [Theory]
        [InlineData("null", "\"2027-01-31\"", "No start date - 01/31/2027")]
        [InlineData("\"2026-09-01\"", "null", "09/01/2026 - No end date")]
        [InlineData("null", "null", "No start date - No end date")]
        public void ACourseWithoutADateShowsItsPlaceholder(string start, string end, string dates)
        {
            var culture = CultureInfo.CurrentCulture;
            // The invariant culture makes dates print as MM/dd/yyyy; for example, "2027-01-31" in
            // row one gives "01/31/2027". The old culture comes back in finally.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try { Assert.Equal(dates, JsonConvert.DeserializeObject<CanvasCourse>($"{{\"start_at\":{start},\"end_at\":{end}}}").Dates); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public async Task AnnouncementsShowTheFeedAndATappedItemOpensItsArticleWhoseLinksGoToTheBrowser()
        {
            var main = await phone.SignInAsync("I100001");
            var menuList = main.Master.FindByName<ListView>("ListViewMenu");
            var entries = (IEnumerable<HomeMenuItem>)menuList.ItemsSource;
            // The staff entry only appears once the role lookup is done, so the test waits for it
            // before selecting.
            await Until(() => entries.Any(e => e.Title == "empl. Announcements"));
            await Handset.RunAsync(() => menuList.SelectedItem = entries.First(e => e.Title == "empl. Announcements"));
            var page = await Handset.WaitForPageAsync<NewsFeedPage>();
            // The page takes the feed's title once the feed has loaded.
            await Until(() => page.Title == "Medewerkersplein");

            var items = await Handset.RunAsync(() => Model<NewsItem>(page).Items.ToList());
            Assert.Equal(new[] { "Personeelsborrel", "Studiedag januari" }, items.Select(i => i.Title));
            // The subtitle is the publication time as dd-MM-yyyy HH:mm, then the author.
            Assert.Equal("11-12-2026 16:00 - Personeelsvereniging", items[0].SubTitle);
            Assert.Equal("https://www.school.example/images/medewerkersplein-1-thumb.jpg", items[0].Thumb);

            await Handset.RunAsync(() => page.FindByName<ListView>("ItemsListView").SelectedItem = items[1]);
            var article = await Handset.WaitForPageAsync<BrowserPage>();
            var view = (WebView)article.Content;
            Assert.Equal("Studiedag januari", article.Title);
            // The article shows exactly the HTML that NewsTemplate makes for the tapped item.
            Assert.Equal(new NewsTemplate { Model = items[1] }.GenerateString(), ((HtmlWebViewSource)view.Source).Html);

            var (cancelled, from) = await Handset.RunAsync(() =>
            {
                Loaded(view);
                return TapLink(view, "https://www.school.example/studiedag");
            });
            // After the article has loaded, a tapped link is cancelled in the web view and opened
            // in the browser instead.
            Assert.True(cancelled);
            await Handset.WaitForLogAsync(l => l == "browser: https://www.school.example/studiedag", from);
        }

        [Fact]
        public async Task NewsShowsAtMost15ItemsAndPullToRefreshAsksTheServerAgain()
        {
            await phone.SignInAsync("I100001");
            var page = await Open<NewsFeedPage>(MenuItemType.News);
            var model = Model<NewsItem>(page);
            await Until(() => page.Title == "Nieuws");
            // The news feed is asked for with items=15, so the list holds 15 items.
            Assert.Equal(15, await Handset.RunAsync(() => model.Items.Count));

            // A fresh cache entry that differs from the server: only a real refresh replaces it.
            await Handset.RunAsync(() => Barrel.Current.Add("newsfeeds/Torsavex/?items=15",
                new NewsFeed { Title = "Cached", Items = new[] { new NewsItem { Title = "old" } } }, TimeSpan.FromHours(1)));
            await Handset.RunAsync(() => ((IListViewController)page.FindByName<ListView>("ItemsListView")).SendRefreshing());
            // The refresh is complete when IsRefreshing is false again with the server's 15 items
            // in place.
            await Until(() => !model.IsRefreshing && model.Items.Count == 15);
            // The server's title "Nieuws", not "Cached", shows the refresh went past the fresh
            // cache entry.
            Assert.Equal("Nieuws", await Handset.RunAsync(() => page.Title));
        }

        [Fact]
        public async Task AFeedTheServerDoesNotKnowShowsTheErrorMessage()
        {
            var main = await phone.SignInAsync("I100001");
            // A page for a feed name the server lacks is pushed directly, since no menu entry
            // leads to it.
            var page = await Handset.RunAsync(() => new NewsFeedPage("Unknown"));
            await Handset.RunAsync(() => main.Detail.Navigation.PushAsync(page));
            var model = Model<NewsItem>(page);
            await Until(() => model.ResultEmpty);

            // The message names the relative URL the page asked for and the status code.
            Assert.Equal("Server of newsfeeds/Unknown/?items=15 responded with 404", model.ErrorMsg);
        }

        [Theory]
        [InlineData("https://img.example/a.jpg?w=1&h=2", "<img src=\"https://img.example/a.jpg?w=1&amp;h=2\"")]
        [InlineData(null, null)]
        public void NewsTemplateEncodesTheItemsTextAndShowsItsImageWhenItHasOne(string image, string img)
        {
            // Title and author hold characters that must be HTML-encoded. The content is already
            // HTML and must go in unchanged.
            var html = new NewsTemplate { Model = new NewsItem { Title = "Q&A <live>", Author = "Tom & Jerry",
                PubDate = new DateTime(2026, 12, 1, 9, 5, 0), Image = image, Content = "<p>Read <a href=\"https://x.example\">more</a></p>" } }.GenerateString();

            Assert.Contains("<h1>Q&amp;A &lt;live&gt;</h1>", html);
            // 1 December 2026, 09:05 is written day first as "01-12-2026 09:05", followed by the
            // encoded author.
            Assert.Contains("01-12-2026 09:05 - Tom &amp; Jerry", html);
            Assert.Contains("<div><p>Read <a href=\"https://x.example\">more</a></p></div>", html);
            // With no image, no img tag is written. With one, its URL is attribute-encoded, so "&"
            // becomes "&amp;".
            if (img == null) Assert.DoesNotContain("<img", html);
            else Assert.Contains(img, html);
        }

        [Fact]
        public async Task BrowserPageLetsTheArticleLoadAndHandsLaterLinksToTheBrowser()
        {
            var (beforeLoad, afterLoad, from) = await Handset.RunAsync(() =>
            {
                var view = (WebView)new BrowserPage(new NewsItem { Title = "T", Content = "<p>x</p>" }).Content;
                // Before the first load finishes, navigation is allowed, so the article's own
                // content can load.
                var before = TapLink(view, "https://api.campus.example/news/").cancelled;
                Loaded(view);
                var (after, start) = TapLink(view, "https://www.school.example/nieuws");
                return (before, after, start);
            });

            Assert.False(beforeLoad);
            Assert.True(afterLoad);
            await Handset.WaitForLogAsync(l => l == "browser: https://www.school.example/nieuws", from);
            // The link let through before the load must not also have been sent to the browser.
            Assert.DoesNotContain(Handset.Log, l => l == "browser: https://api.campus.example/news/");
        }
    }
}
