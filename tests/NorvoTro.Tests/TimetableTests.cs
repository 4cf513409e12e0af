/*
 * Exercises timetables end to end: the user's schedule grouped by day, the lesson page with its
 * room and teacher links, the picker of other timetables, and the empty and failed cases.
 * OpenAsync signs in, selects Schedule in the menu and can push a further page. Shown waits until
 * a new page is visible and its view model has finished loading, so assertions read settled lists.
 * Until polls every 20 ms for up to 15 seconds. The last test calls Schedule.ToGroupedArray
 * directly.
 */
using MonkeyCache.LiteDB;
using NorvoTro.Models;
using NorvoTro.Phone;
using NorvoTro.ViewModels;
using NorvoTro.Views;
using Xamarin.Forms;
using Xunit;

namespace NorvoTro.Tests;

/// <summary>Jobs 5, 6 and 7: my schedule, the lesson page, other timetables.</summary>
[Collection("Phone")]
public class TimetableTests
{
    private readonly PhoneFixture phone;
    public TimetableTests(PhoneFixture phone) { this.phone = phone; }
    static Task<T> On<T>(Func<T> func) => Handset.RunAsync(func);

    static async Task Until(Func<bool> condition)
    {
        for (var end = DateTime.UtcNow.AddSeconds(15); !await On(condition); await Task.Delay(20))
            if (DateTime.UtcNow > end) throw new TimeoutException();
    }

    // Waits for a page (other than before) whose list has loaded.
    static async Task<T> Shown<T>(Page before = null) where T : Page
    {
        // A page counts as shown once it is the visible T, differs from before and its view model
        // is not busy; a schedule must also report items or emptiness, and any other view model is
        // cast to ScheduleListViewModel and needs items.
        await Until(() => Handset.VisiblePage is T p && p != before && p.BindingContext is BaseViewModel { IsBusy: false } vm
            && (vm is ScheduleViewModel s ? s.ResultItems || s.ResultEmpty : ((ScheduleListViewModel)vm).ResultItems));
        return (T)await On(() => Handset.VisiblePage);
    }

    // Signs in, picks Schedule in the menu as a tap would, and pushes next (if any) on it.
    async Task<SchedulePage> OpenAsync(string id, Func<Page> next = null)
    {
        var main = await phone.SignInAsync(id);
        await Handset.RunAsync(() =>
        {
            var menu = ((MenuPage)main.Master).FindByName<ListView>("ListViewMenu");
            // Setting SelectedItem on the menu list runs the same selection handling as a tap.
            menu.SelectedItem = ((IEnumerable<HomeMenuItem>)menu.ItemsSource).First(m => m.Id == MenuItemType.Schedule);
        });
        var page = await Shown<SchedulePage>();
        // The extra page is pushed on top, and the schedule page is still returned so callers can
        // pass it to Shown as before.
        if (next != null) await Handset.RunAsync(() => page.Navigation.PushAsync(next()));
        return page;
    }

    static List<Grouping<string, Lesson>> DaysOf(Page page) => ((ScheduleViewModel)page.BindingContext).Items.ToList();
    static Task<List<Grouping<string, Lesson>>> Days(Page page) => On(() => DaysOf(page));
    static Task Select(Page page, string list, object item) => Handset.RunAsync(() => page.FindByName<ListView>(list).SelectedItem = item);

    static Task Tap(Page page, string name) =>
        Handset.RunAsync(() => { var l = page.FindByName<Label>(name); ((TapGestureRecognizer)l.GestureRecognizers[0]).SendTapped(l); });

    [Fact]
    public async Task MyScheduleIsGroupedPerDayInTimeOrderAndPullToRefreshAsksTheServer()
    {
        var page = await OpenAsync("S200001");
        var days = await Days(page);
        Assert.Equal("My schedule", page.Title);
        // One group per day from the 14th to the 18th, and on the second day 08:30 comes before
        // 13:00.
        Assert.Equal(new[] { 14, 15, 16, 17, 18 }, days.Select(d => d[0].Start.Day));
        Assert.Equal(new[] { "08:30", "13:00" }, days[1].Select(l => l.StartString));
        Assert.Equal("Sanne de Vries", days[0][0].TeacherString);

        // A fresh entry under the same key: only the server brings the lessons back.
        Barrel.Current.Add("schedule/me", new Schedule { Title = "Cached", Data = new Lesson[0] }, TimeSpan.FromHours(1));
        var list = page.FindByName<ListView>("ItemsListView");
        // Once IsRefreshing clears, five days prove that the reload came from the server and not
        // from the empty "Cached" entry.
        await Handset.RunAsync(() => ((IListViewController)list).SendRefreshing());
        await Until(() => !list.IsRefreshing);
        Assert.Equal(("My schedule", 5), await On(() => (page.Title, DaysOf(page).Count)));
    }

    [Fact]
    public async Task ALessonShowsItsDetailsAndOpensItsRoomAndTeacher()
    {
        var page = await OpenAsync("S200001");
        var lesson = (await Days(page))[0][0];
        await Select(page, "ItemsListView", lesson);
        var lessonPage = await Handset.WaitForPageAsync<LessonPage>();
        var texts = await On(() => ((Grid)lessonPage.Content).Children.OfType<Label>().Select(l => l.Text).ToHashSet());
        // The label texts are the superset, so all six strings must appear on the lesson page, in
        // any order.
        Assert.Subset(texts, new HashSet<string> { "Informatica Les 1: variabelen", lesson.DateString, "08:30 - 09:20", "B1.12", "1A", "Sanne de Vries" });

        await Tap(lessonPage, "btnRoom");
        // Passing the first schedule page as before keeps Shown from accepting it while the room
        // schedule loads.
        var room = await Shown<SchedulePage>(page);
        Assert.Equal("Schedule B1.12", room.Title);
        await Handset.RunAsync(() => room.Navigation.PopAsync());

        await Tap(lessonPage, "btnTeacher");
        var person = await Handset.WaitForPageAsync<PersonPage>();
        Assert.Equal("I100001", ((PersonViewModel)person.BindingContext).Person.Id);
    }

    [Fact]
    public async Task TheTeacherOfALessonWithoutAMatchedTeacherOpensNothing()
    {
        var page = await OpenAsync("S200001");
        var lesson = (await Days(page))[2][0];
        Assert.Equal(("hout", null), (lesson.TeacherString, lesson.Teacher));
        await Select(page, "ItemsListView", lesson);
        var lessonPage = await Handset.WaitForPageAsync<LessonPage>();
        var errors = Handset.Errors.Count;
        await Tap(lessonPage, "btnTeacher");
        Assert.Same(lessonPage, await On(() => Handset.VisiblePage));
        // The same page stays visible and Handset.Errors gains nothing, so the tap is ignored and
        // does not fail.
        Assert.Equal(errors, Handset.Errors.Count);
    }

    [Fact]
    public async Task OtherTimetablesArePickedByKindAndName()
    {
        var page = await OpenAsync("I100001");
        await Handset.RunAsync(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());
        var kinds = await Handset.WaitForPageAsync<ScheduleCategoryPage>();
        await Handset.RunAsync(() => ((ListView)kinds.Content).SelectedItem = ScheduleKind.Room);
        var list = await Shown<ScheduleListPage>();
        var vm = (ScheduleListViewModel)list.BindingContext;
        Assert.Equal(new[] { "A2.01", "B1.12", "C0.04", "Sporthal" }, await On(() => vm.Items.Select(i => i.Name)));

        var bar = list.FindByName<SearchBar>("SearchBar");
        var found = await On(() => { bar.Text = "b1"; bar.OnSearchButtonPressed(); return vm.Items.ToList(); });
        Assert.Equal("B1.12", Assert.Single(found).Name);
        await Select(list, "ItemListView", found[0]);
        var other = await Shown<SchedulePage>(page);
        Assert.Equal(("Schedule B1.12", 5), (other.Title, (await Days(other)).Sum(d => d.Count)));
    }

    [Fact]
    public async Task TypingFiltersOnly600MsAfterTheLastKeystroke()
    {
        await OpenAsync("I100001", () => new ScheduleListPage(ScheduleKind.Room));
        var list = await Shown<ScheduleListPage>();
        var vm = (ScheduleListViewModel)list.BindingContext;
        var bar = list.FindByName<SearchBar>("SearchBar");
        var filtered = DateTime.MaxValue;
        // Only the time of the first list change is kept; DateTime.MaxValue marks that none has
        // happened yet.
        vm.Items.CollectionChanged += (s, e) => filtered = filtered == DateTime.MaxValue ? DateTime.UtcNow : filtered;

        await Handset.RunAsync(() => bar.Text = "zz");
        await Task.Delay(100);
        // Had "zz" been filtered 100 ms earlier, filtered would come before typed and the
        // difference would be negative; 590 rather than 600 allows for timer slack.
        var typed = await On(() => { bar.Text = "b1"; return DateTime.UtcNow; });
        await Until(() => vm.Items.Count == 1);
        Assert.True(filtered - typed >= TimeSpan.FromMilliseconds(590));
        Assert.Equal("B1.12", vm.Items[0].Name);
    }

    [Theory]
    [InlineData(ScheduleKind.Any, "", 24, "1A")]
    [InlineData(ScheduleKind.Subject, "N", 6, "Economie")]
    [InlineData(ScheduleKind.Teacher, "de vries", 1, "vrie")]
    [InlineData(ScheduleKind.User, "sanne", 1, "I100001")]
    public async Task TimetablesAreFilteredByKindThenOnNameOrDescription(ScheduleKind kind, string text, int count, string first)
    {
        await OpenAsync("I100001", () => new ScheduleListPage(kind));
        var vm = (ScheduleListViewModel)(await Shown<ScheduleListPage>()).BindingContext;
        // FilterAutocomplete runs directly after SearchText is set, so no typing delay applies;
        // for Subject and "N", six names remain and "Economie" comes first.
        var names = await On(() => { vm.SearchText = text; vm.FilterAutocomplete(); return vm.Items.Select(i => i.Name).ToList(); });
        Assert.Equal((count, first), (names.Count, names.FirstOrDefault()));
    }

    [Theory]
    [InlineData("I100004", "schedule/me", "No lessons found")]
    [InlineData("I100001", "schedule/user/X999", "Server of schedule/user/X999 responded with 404")]
    public async Task AnEmptyOrFailedScheduleShowsTheMessageInsteadOfTheList(string id, string url, string message)
    {
        var page = await OpenAsync(id, () => new SchedulePage(url));
        var vm = (ScheduleViewModel)(await Shown<SchedulePage>(page)).BindingContext;
        // Both an empty schedule and a 404 set ResultEmpty, leave ResultItems false and put the
        // message in ErrorMsg.
        Assert.Equal((message, true, false), (vm.ErrorMsg, vm.ResultEmpty, vm.ResultItems));
    }

    [Fact]
    public async Task ToGroupedArrayOrdersDaysAndLessonsAndMatchesTeachersOnAbbreviation()
    {
        // Each lesson starts with a blank Person as Teacher, so the final assertion shows
        // ToGroupedArray overwriting it: with the match for "vrie", and with null for "hout" and
        // for a missing abbreviation.
        Lesson L(string start, string abbreviation) => new Lesson { Start = DateTime.Parse(start), TeacherAbbreviation = abbreviation, Teacher = new Person() };
        var vrie = new Person { PersonalTitle = "vrie", DisplayName = "Sanne de Vries" };
        var schedule = new Schedule
        {
            Teachers = new[] { null, vrie },
            Data = new List<Lesson> { L("2026-12-15T13:00", "vrie"), L("2026-12-14T10:00", "hout"), L("2026-12-15T08:30", null) }
        };

        var days = (await schedule.ToGroupedArray()).ToList();
        var lessons = days.SelectMany(d => d).ToList();
        // The second part of the day key is the date, and the 14th sorts first although the 15th's
        // lessons lead in Data.
        Assert.Equal(new[] { "14-12-2026", "15-12-2026" }, days.Select(d => d.Key.Split(' ')[1]));
        Assert.Equal(new[] { "10:00", "08:30", "13:00" }, lessons.Select(l => l.StartString));
        Assert.Equal(new[] { null, null, vrie }, lessons.Select(l => l.Teacher));
    }
}
