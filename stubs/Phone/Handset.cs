// Stands in for the phone's platform head (MainActivity, Forms.Init, LoadApplication, the browser and the app's
// URL-scheme activity): installs the Forms platform on a main-loop thread, starts the app, and shows on the
// console (and in Log) what a phone would show: pages, opened URLs, speech, vibration.
using System.Net;
using NorvoTro.Authentication;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorvoTro.Phone;

public static class Handset
{
    static readonly object gate = new();
    static readonly List<string> log = new();
    static readonly List<Exception> errors = new();
    static MainLoop loop;
    static Lifecycle lifecycle;
    static Task browserTask = Task.CompletedTask;

    /// <summary>The running app (null before Start).</summary>
    public static App Current { get; private set; }

    /// <summary>The main (UI) thread.</summary>
    public static Thread MainThread => loop?.Thread;

    /// <summary>Everything the phone showed, in order: "page: LoginPage 'Login'", "browser: https://...",
    /// "launcher: tel:...", "callback: example.school...", "speech: ...", "vibration: 500 ms", "error: ...".</summary>
    public static IReadOnlyList<string> Log { get { lock (gate) return log.ToArray(); } }

    /// <summary>Raised (on the thread that logs) for every new Log entry.</summary>
    public static event Action<string> Logged;

    /// <summary>Exceptions that reached the main loop unhandled (on a phone: a crash), e.g. from async void handlers.</summary>
    public static IReadOnlyList<Exception> Errors { get { lock (gate) return errors.ToArray(); } }

    /// <summary>The page the phone shows: the innermost current page under Application.MainPage.</summary>
    public static Page VisiblePage => lifecycle?.MainPage is { } main ? Lifecycle.Leaf(main) : null;

    /// <summary>The browser's latest navigation (fetch and redirect handling); completes when the browser is done.</summary>
    public static Task BrowserTask { get { lock (gate) return browserTask; } }

    /// <summary>Network state the app sees through Connectivity.NetworkAccess (NetworkAccess.None = offline).</summary>
    public static NetworkAccess NetworkAccess { get => PhoneHooks.NetworkAccess; set => PhoneHooks.NetworkAccess = value; }

    /// <summary>Installs the platform (once per process): main loop, Forms platform services, Essentials hooks.</summary>
    public static void Init()
    {
        lock (gate)
        {
            if (loop != null) return;
            loop = new MainLoop(OnUnhandled);
            Device.PlatformServices = new PhonePlatformServices(loop);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            lifecycle = new Lifecycle(loop, page => Write($"page: {page.GetType().Name} '{page.Title}'"), w => Write("warning: " + w));
            PhoneHooks.Browser = OpenBrowser;
            PhoneHooks.Launcher = url => { Write("launcher: " + url); return Task.CompletedTask; };
            PhoneHooks.Speak = text => Write("speech: " + text);
            PhoneHooks.Vibrate = duration => Write($"vibration: {duration.TotalMilliseconds} ms");
        }
    }

    /// <summary>Creates the app and starts it on the main loop (Init first if needed); its MainPage appears.
    /// A second call restarts the app in this process: the old one sleeps (saving its properties) and its pages
    /// disappear; files are kept. Static state inside the app (AccountStore.Default, ...) lives on.</summary>
    public static App Start()
    {
        Init();
        App Run()
        {
            if (Current != null) Stop();
            var app = new App();
            Application.Current = app;
            Current = app;
            lifecycle.Attach(app);
            app.SendStart();
            return app;
        }
        return loop.IsCurrent ? Run() : RunAsync(Run).GetAwaiter().GetResult();
    }

    /// <summary>Sends the app to sleep (OnSleep; properties are saved) and hides its pages; blocks until done.</summary>
    public static void Stop()
    {
        if (loop == null) return;
        void Run()
        {
            if (Current == null) return;
            lifecycle.Detach();
            Current.SendSleep();
            Current = null;
        }
        if (loop.IsCurrent) Run(); else RunAsync(Run).GetAwaiter().GetResult();
    }

    /// <summary>Runs work on the main loop; the task completes (or faults) when it has run.</summary>
    public static Task RunAsync(Action action) => RunAsync(() => { action(); return true; });

    public static Task<T> RunAsync<T>(Func<T> func)
    {
        Init();
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        loop.Post(() => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } });
        return tcs.Task;
    }

    /// <summary>Runs async work on the main loop (its awaits resume there) and completes when it has.</summary>
    public static Task RunAsync(Func<Task> func) => RunAsync(async () => { await func(); return true; });

    public static Task<T> RunAsync<T>(Func<Task<T>> func) => RunAsync<Task<T>>(func).Unwrap();

    /// <summary>Waits until a Log entry (at index from or later) matches; returns it. Throws TimeoutException.</summary>
    public static async Task<string> WaitForLogAsync(Func<string, bool> match, int from = 0, TimeSpan? timeout = null)
    {
        var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
        while (true)
        {
            var found = Log.Skip(from).FirstOrDefault(match);
            if (found != null) return found;
            if (DateTime.UtcNow > deadline) throw new TimeoutException("no matching log entry; log:\n" + string.Join("\n", Log.Skip(from)));
            await Task.Delay(20);
        }
    }

    /// <summary>Waits until the phone shows a page of type TPage (see VisiblePage) and returns it.</summary>
    public static async Task<TPage> WaitForPageAsync<TPage>(TimeSpan? timeout = null) where TPage : Page
    {
        var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
        while (true)
        {
            if (await RunAsync(() => VisiblePage) is TPage page) return page;
            if (DateTime.UtcNow > deadline) throw new TimeoutException($"{typeof(TPage).Name} not shown; showing {VisiblePage?.GetType().Name}");
            await Task.Delay(20);
        }
    }

    /// <summary>The app's URL-scheme callback (what the Android activity registered for the redirect scheme does):
    /// hands the URL to the waiting authenticator on the main loop.</summary>
    public static Task OpenUrlSchemeAsync(string url)
    {
        Write("callback: " + url);
        return RunAsync(() => AuthenticationState.Authenticator?.OnPageLoading(new Uri(url)));
    }

    /// <summary>Clears the Log (not Errors).</summary>
    public static void ClearLog() { lock (gate) log.Clear(); }

    internal static void Write(string line)
    {
        lock (gate) log.Add(line);
        Console.WriteLine(line);
        Logged?.Invoke(line);
    }

    static void OnUnhandled(Exception e)
    {
        lock (gate) errors.Add(e);
        Write("error: " + e);
    }

    // The phone's browser. With TORSAVEX_SERVER set, https://*.example pages are fetched from that server
    // (redirects not followed); a redirect to the app's URL scheme goes to the URL-scheme callback.
    static Task OpenBrowser(string url)
    {
        Write("browser: " + url);
        var navigation = Task.Run(() => Browse(url));
        lock (gate) browserTask = navigation;
        return Task.CompletedTask; // like a phone: the browser runs on its own
    }

    static async Task Browse(string url)
    {
        try
        {
            var server = Environment.GetEnvironmentVariable("TORSAVEX_SERVER");
            var uri = new Uri(url);
            if (string.IsNullOrEmpty(server) || uri.Scheme != Uri.UriSchemeHttps || !uri.Host.EndsWith(".example")) return;
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            using var response = await http.GetAsync(server.TrimEnd('/') + uri.PathAndQuery);
            var location = response.Headers.TryGetValues("Location", out var values) ? values.FirstOrDefault() : null;
            var appScheme = new Uri(AuthenticationSettings.RedirectUri).Scheme + ":";
            if (location != null && location.StartsWith(appScheme, StringComparison.OrdinalIgnoreCase))
                await OpenUrlSchemeAsync(location);
            else
                Write($"browser: {(int)response.StatusCode} {response.StatusCode}{(location != null ? " -> " + location : "")}");
        }
        catch (Exception e) { Write($"browser: failed {url}: {e.GetType().Name}: {e.Message}"); }
    }
}
