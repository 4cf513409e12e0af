// Stands in for what Android's page renderers do for the page lifecycle (Forms core does almost none of it):
// Appearing/Disappearing when Application.MainPage, a MasterDetailPage's Detail, or a NavigationPage's stack
// changes, and reporting the page that is now on screen.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace NorvoTro.Phone;

sealed class Lifecycle(MainLoop loop, Action<Page> shown, Action<string> warn)
{
    readonly HashSet<Page> visible = new();
    readonly ConditionalWeakTable<Page, object> watched = new();
    readonly ConditionalWeakTable<NavigationPage, Page> shownTop = new();   // the page a NavigationPage shows
    readonly ConditionalWeakTable<MasterDetailPage, Page> shownDetail = new();
    Application app;
    Page shownMain;

    public Page MainPage => shownMain;

    /// <summary>The innermost page on screen: a NavigationPage's current page, a MasterDetailPage's detail's.</summary>
    public static Page Leaf(Page page) => page switch
    {
        NavigationPage nav when nav.CurrentPage != null => Leaf(nav.CurrentPage),
        MasterDetailPage md when md.Detail != null => Leaf(md.Detail),
        _ => page,
    };

    public void Attach(Application application)
    {
        Detach();
        app = application;
        app.PropertyChanged += OnAppPropertyChanged;
        ShowMain(app.MainPage);
    }

    public void Detach()
    {
        if (app == null) return;
        app.PropertyChanged -= OnAppPropertyChanged;
        if (shownMain != null) Hide(shownMain);
        shownMain = null;
        app = null;
    }

    void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Application.MainPage) && sender == app) OnLoop(() => ShowMain(app.MainPage), "Application.MainPage");
    }

    void ShowMain(Page page)
    {
        if (page == shownMain) return;
        if (shownMain != null) Hide(shownMain);
        shownMain = page;
        if (page != null) { Show(page); shown(Leaf(page)); }
    }

    // Renderers run on the UI thread; a change made elsewhere is carried there (Android would throw instead).
    void OnLoop(Action action, string what)
    {
        if (loop.IsCurrent) { action(); return; }
        warn($"{what} changed off the main thread");
        loop.Post(action);
    }

    void Show(Page page)
    {
        if (page == null || !visible.Add(page)) return;
        Watch(page);
        page.SendAppearing(); // a NavigationPage forwards this to its CurrentPage; Page guards against repeats
        switch (page)
        {
            case MasterDetailPage md:
                Show(md.Master);
                Show(md.Detail);
                shownDetail.AddOrUpdate(md, md.Detail);
                break;
            case NavigationPage nav:
                shownTop.AddOrUpdate(nav, nav.CurrentPage);
                Show(nav.CurrentPage);
                break;
        }
    }

    void Hide(Page page)
    {
        if (page == null || !visible.Remove(page)) return;
        switch (page)
        {
            case MasterDetailPage md:
                Hide(shownDetail.TryGetValue(md, out var detail) ? detail : md.Detail);
                Hide(md.Master);
                break;
            case NavigationPage nav:
                Hide(shownTop.TryGetValue(nav, out var top) ? top : nav.CurrentPage);
                break;
        }
        page.SendDisappearing();
    }

    void Watch(Page page)
    {
        if (watched.TryGetValue(page, out _)) return;
        watched.Add(page, null);
        switch (page)
        {
            case MasterDetailPage md:
                md.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(MasterDetailPage.Detail)) OnLoop(() => DetailChanged(md), "MasterDetailPage.Detail");
                };
                break;
            case NavigationPage nav:
                var controller = (INavigationPageController)nav;
                controller.PushRequested += (_, e) => OnLoop(() => StackChanged(nav, e.Page), "NavigationPage stack (push)");
                controller.PopToRootRequested += (_, e) => OnLoop(() => StackChanged(nav, e.Page), "NavigationPage stack (pop to root)");
                controller.PopRequested += (_, e) =>
                {
                    // Raised before the page leaves the stack: the page under it is revealed.
                    var pages = controller.Pages.ToList();
                    var index = pages.IndexOf(e.Page);
                    var revealed = index > 0 ? pages[index - 1] : null;
                    OnLoop(() => StackChanged(nav, revealed), "NavigationPage stack (pop)");
                };
                break;
        }
    }

    void DetailChanged(MasterDetailPage md)
    {
        if (!visible.Contains(md) || !shownDetail.TryGetValue(md, out var old) || old == md.Detail) return;
        Hide(old);
        shownDetail.AddOrUpdate(md, md.Detail);
        Show(md.Detail);
        if (md.Detail != null) shown(Leaf(md.Detail));
    }

    void StackChanged(NavigationPage nav, Page top)
    {
        if (!visible.Contains(nav) || top == null || !shownTop.TryGetValue(nav, out var old) || old == top) return;
        Hide(old);
        shownTop.AddOrUpdate(nav, top);
        Show(top);
        shown(Leaf(top));
    }
}
