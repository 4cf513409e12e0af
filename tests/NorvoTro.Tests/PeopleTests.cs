/*
 * Drives the employee list, the person page, planning and profile search through the shared
 * PhoneFixture, and signs in as a chosen person before each scenario. Loading is awaited by
 * polling: Until re-checks a condition through Handset.RunAsync every 20 ms for up to 10 seconds,
 * and Handset.WaitForPageAsync waits for a page type. OpenPersonFromEmployeesAsync chains the
 * employee list, a row selection and the wait for role loading, so the button tests start from a
 * settled PersonPage. The Details and Match tests are plain unit checks that need no sign-in.
 */
using System.Reflection;
using NorvoTro.Models;
using NorvoTro.Phone;
using NorvoTro.ViewModels;
using NorvoTro.Views;
using Xamarin.Forms;
using Xunit;

namespace NorvoTro.Tests
{
    // Jobs 9, 10, 12 and 13: employees, person page, planning, Hello Talent.
    [Collection("Phone")]
    public class PeopleTests
    {
        private readonly PhoneFixture phone;

        public PeopleTests(PhoneFixture phone) { this.phone = phone; }

        /// <summary>
        /// Navigates the way the menu does, by passing the enum value as an int to
        /// MainPage.NavigateFromMenu, then waits for the page of type T.
        /// </summary>
        static async Task<T> OpenAsync<T>(MenuItemType type) where T : Page
        {
            await Handset.RunAsync(() => ((MainPage)Application.Current.MainPage).NavigateFromMenu((int)type));
            return await Handset.WaitForPageAsync<T>();
        }

        static async Task Until(Func<bool> condition)
        {
            // The condition is checked before the deadline, so one that is already true returns at
            // once; after 10 seconds a TimeoutException ends the wait.
            for (var deadline = DateTime.UtcNow.AddSeconds(10); !await Handset.RunAsync(condition); await Task.Delay(20))
                if (DateTime.UtcNow > deadline) throw new TimeoutException("condition not met");
        }

        /// <summary>
        /// Acting and reading happen in one RunAsync call, so the array shows the list exactly as
        /// the action left it; this only suits changes made synchronously, such as the search
        /// button, not the delayed typing filter.
        /// </summary>
        static Task<string[]> Names(StaffViewModel vm, Action act) =>
            Handset.RunAsync(() => { act(); return vm.Items.Select(p => p.DisplayName).ToArray(); });

        // Phone, mail, schedule and planning buttons, in that order.
        static List<Button> Buttons(PersonPage page) =>
            ((Grid)((ScrollView)page.Content).Content).Children.OfType<StackLayout>().First().Children.Cast<Button>().ToList();

        static async Task<PersonPage> OpenPersonFromEmployeesAsync(string id)
        {
            var staff = await OpenAsync<StaffPage>(MenuItemType.Employees);
            var vm = (StaffViewModel)staff.BindingContext;
            // Selecting before all seven people have arrived would find no matching row.
            await Until(() => vm.Items.Count == 7);
            await Handset.RunAsync(() => staff.FindByName<ListView>("ItemsListView").SelectedItem = vm.Items.First(p => p.Id == id));
            var page = await Handset.WaitForPageAsync<PersonPage>();
            // The private loadRoles field is read by reflection, and the helper returns only once
            // it reads false, so callers see the page after that flag has cleared.
            var roleCheckDue = typeof(PersonPage).GetField("loadRoles", BindingFlags.NonPublic | BindingFlags.Instance);
            await Until(() => !(bool)roleCheckDue.GetValue(page));
            return page;
        }

        [Fact]
        public async Task EmployeesAreFilteredByTheSearchTextAndATapOpensThePerson()
        {
            await phone.SignInAsync("I100001");
            var page = await OpenAsync<StaffPage>(MenuItemType.Employees);
            var vm = (StaffViewModel)page.BindingContext;
            var search = page.FindByName<SearchBar>("SearchBar");
            await Until(() => vm.Items.Count == 7);

            await Handset.RunAsync(() => search.Text = "BAKK"); // personal title, 600 ms after typing
            // Setting Text alone does not filter at once, so the result is polled instead of read
            // back directly.
            await Until(() => vm.Items.Count == 1 && vm.Items[0].DisplayName == "Marieke Bakker");

            // Empty text and department at once on the search button.
            Assert.Equal(7, (await Names(vm, () => { search.Text = ""; search.OnSearchButtonPressed(); })).Length);
            // The search button filters immediately, so Names can read the result in the same
            // call; "economie" matches the department of these two people, and index 1 is then
            // Lotte Mulder.
            Assert.Equal(new[] { "Joost Jansen", "Lotte Mulder" }, await Names(vm, () => { search.Text = "economie"; search.OnSearchButtonPressed(); }));

            await Handset.RunAsync(() => page.FindByName<ListView>("ItemsListView").SelectedItem = vm.Items[1]);
            Assert.Equal("Lotte Mulder", (await Handset.WaitForPageAsync<PersonPage>()).Title);
        }

        [Fact]
        public async Task PersonPageButtonsCallMailAndOpenScheduleAndPlanning()
        {
            await phone.SignInAsync("I100001");
            var page = await OpenPersonFromEmployeesAsync("I100002");
            var buttons = Buttons(page);
            // Log entries before this index are ignored, so launches logged by earlier tests
            // cannot satisfy the waits.
            var from = Handset.Log.Count;
            await PhoneFixture.Tap(buttons[0]);
            await Handset.WaitForLogAsync(l => l == "launcher: tel:+31880001002", from);
            await PhoneFixture.Tap(buttons[1]);
            await Handset.WaitForLogAsync(l => l == "launcher: mailto:joost.jansen@school.example", from);

            await PhoneFixture.Tap(buttons[2]);
            var schedule = await Handset.WaitForPageAsync<SchedulePage>();
            await Until(() => schedule.Title == "Schedule Joost Jansen");
            // Popping returns to the same PersonPage instance, so the buttons collected earlier
            // still belong to the visible page.
            await Handset.RunAsync(() => page.Navigation.PopAsync());
            await Handset.WaitForPageAsync<PersonPage>();

            await PhoneFixture.Tap(buttons[3]);
            var planning = await Handset.WaitForPageAsync<PlanningPage>();
            var vm = (PlanningViewModel)planning.BindingContext;
            await Until(() => vm.Items.Count > 0);
            Assert.Equal("Planning Joost Jansen: Lessen Economie, Stage", planning.Title + ": " + string.Join(", ", vm.Items.Select(i => i.ProjectNaam)));
        }

        [Theory]
        [InlineData("I100001", "I100002", true, true, true, true)]   // medewerker viewer, all fields set
        [InlineData("I100003", "I100002", true, true, true, false)]  // viewer without a role: no planning
        [InlineData("I100002", "S200001", false, true, false, true)] // no telephone number, no personal title
        public async Task PersonPageShowsOnlyTheButtonsThatApply(string viewer, string person, bool phoneShown, bool mail, bool schedule, bool planning)
        {
            await phone.SignInAsync(viewer);
            var page = await OpenPersonFromEmployeesAsync(person);
            Assert.Equal(new[] { phoneShown, mail, schedule, planning }, await Handset.RunAsync(() => Buttons(page).Select(b => b.IsVisible).ToArray()));
        }

        [Fact]
        public async Task AccountLoadsMeAndAnUnknownIdShowsTheError()
        {
            await phone.SignInAsync("I100002");
            var page = await OpenAsync<PersonPage>(MenuItemType.Account);
            var vm = (PersonViewModel)page.BindingContext;
            await Until(() => vm.Person != null);
            Assert.Equal("I100002 Joost Jansen", vm.Person.Id + " " + page.Title);

            var unknown = await Handset.RunAsync(() => new PersonPage("X999999"));
            await Handset.RunAsync(() => page.Navigation.PushAsync(unknown));
            // The failure is reported in the page title, so a non-empty Title shows that loading
            // has finished.
            await Until(() => !string.IsNullOrEmpty(unknown.Title));
            Assert.Null(((PersonViewModel)unknown.BindingContext).Person);
            Assert.Equal("Server of people/X999999 responded with 404", unknown.Title);
        }

        [Fact]
        public async Task PersonalPlanningFromTheMenuListsMyItems()
        {
            await phone.SignInAsync("I100001");
            var page = await OpenAsync<PlanningPage>(MenuItemType.Planning);
            var vm = (PlanningViewModel)page.BindingContext;
            await Until(() => vm.Items.Count > 0);
            Assert.Equal("Personal planning", page.Title);
            // FormattableString.Invariant writes 120.5 with a dot whatever the current culture is.
            Assert.Equal(new[] { "1 Lessen ICT OER-ICT - Lesgeven informatica (Klas 1A en 2B) 120.5", "2 Examens OER-EX - Examens nakijken 24" },
                vm.Items.Take(2).Select(i => FormattableString.Invariant($"{i.Kwartaal} {i.ProjectNaam} {i.Details} {i.AantalUren}")));
        }

        /// <summary>
        /// null and "" both give "O - T"; only a non-empty remark such as "R" is appended in
        /// parentheses, giving "O - T (R)".
        /// </summary>
        [Theory]
        [InlineData(null, "O - T")]
        [InlineData("", "O - T")]
        [InlineData("R", "O - T (R)")]
        public void PlanningDetailsAddTheRemarksOnlyWhenThereAreAny(string remarks, string details) =>
            Assert.Equal(details, new PlanningItem { OercodeNaam = "O", TaakNaam = "T", Opmerkingen = remarks }.Details);

        [Fact]
        public void PersonMatchSkipsEmptyFieldsAndIgnoresCase()
        {
            var pieter = new Person { DisplayName = "Pieter van Dijk", Department = "Onderwijsbureau" };
            // "DIJK" matches the display name in another case and "onderwijs" part of the
            // department, while "vrie" occurs in neither.
            Assert.True(pieter.Match("DIJK") && pieter.Match("onderwijs"));
            Assert.False(pieter.Match("vrie"));
            Assert.True(new Person { PersonalTitle = "bakk" }.Match("Bak"));
            Assert.False(new Person().Match("a"));
        }

        [Fact]
        public async Task HelloTalentFindsStaffProfilesAndOpensATappedOne()
        {
            await phone.SignInAsync("I100001");
            var page = await OpenAsync<HelloTalentPage>(MenuItemType.HelloTalent);
            var vm = (SharepointSearchViewModel)page.BindingContext;
            // Single throws unless the layout holds exactly one SearchBar among its direct
            // children.
            var search = ((StackLayout)page.Content).Children.OfType<SearchBar>().Single();

            await Handset.RunAsync(() => { search.Text = "python"; search.OnSearchButtonPressed(); });
            await Until(() => !vm.IsBusy);
            Assert.Equal(new[] { "I100001" }, vm.Items.Select(p => p.Username)); // student S200001 left out

            var from = Handset.Log.Count;
            await Handset.RunAsync(() => page.FindByName<ListView>("PeopleListView").SelectedItem = vm.Items[0]);
            await Handset.WaitForLogAsync(l => l == "browser: https://profiles.example/hellotalent/Profile/I100001", from);

            await Handset.RunAsync(() => { search.Text = "xyzzy"; search.OnSearchButtonPressed(); });
            await Until(() => !vm.IsBusy);
            // A search without hits leaves Items empty, sets ResultEmpty and puts the message in
            // ErrorMsg.
            Assert.True(vm.ResultEmpty && vm.Items.Count == 0);
            Assert.Equal("No profiles found", vm.ErrorMsg);
        }
    }
}
