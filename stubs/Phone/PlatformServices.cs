// Stands in for Xamarin.Forms.Platform.Android's platform services: main-thread dispatch, timers, the animation
// ticker, and the dependency-service pieces (system resources, Application.Properties storage) a head registers.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorvoTro.Phone;

sealed class PhonePlatformServices(MainLoop loop) : IPlatformServices
{
    public bool IsInvokeRequired => !loop.IsCurrent;
    public string RuntimePlatform => Device.Android;
    /// <summary>
    /// Always Light in this stub, where Android reports the device's dark or light setting.
    /// </summary>
    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    public void BeginInvokeOnMainThread(Action action) => loop.Post(action);
    public Ticker CreateTicker() => new PhoneTicker(loop);
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Append(typeof(App).Assembly).Distinct().ToArray();

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => loop.Post(() =>
        {
            if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
        }), null, interval, Timeout.InfiniteTimeSpan);
    }

    public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri.OriginalString);
    public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
    public Color GetNamedColor(string name) => Color.Default;
    /// <summary>
    /// Gives a zero size for every view, where Android measures the view's native control.
    /// </summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(Size.Zero);

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
        NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24,
        NamedSize.Subtitle => 16, _ => 14,
    };

    /// <summary>
    /// Throws here, where Android downloads the URI.
    /// </summary>
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotImplementedException();
    public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(); // UriImageSource's cache
    public void QuitApplication() => throw new NotImplementedException();
}

/// <summary>Animation ticker: a 16 ms timer that sends the signals on the main loop.</summary>
sealed class PhoneTicker(MainLoop loop) : Ticker
{
    Timer timer;
    int pending;

    protected override void EnableTimer()
    {
        timer?.Dispose();
        timer = new Timer(_ =>
        {
            if (Interlocked.Exchange(ref pending, 1) == 1) return; // the loop has not caught up yet
            loop.Post(() => { Volatile.Write(ref pending, 0); SendSignals(); });
        }, null, 16, 16);
    }

    protected override void DisableTimer()
    {
        timer?.Dispose();
        timer = null;
    }
}

/// <summary>The app's isolated storage: LocalApplicationData/NorvoTro/isolated.</summary>
sealed class IsolatedStorage : IIsolatedStorageFile
{
    static string Full(string path) => Path.Combine(Xamarin.Essentials.PhoneHooks.DataFolder, "isolated", path);

    public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
        return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}

sealed class SystemResourcesProvider : ISystemResourcesProvider
{
    /// <summary>
    /// Empty in this stub, where Android fills in the device text styles.
    /// </summary>
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

/// <summary>Keeps Application.Properties in LocalApplicationData/NorvoTro/properties.json; completes synchronously.</summary>
sealed class PropertiesDeserializer : IDeserializer
{
    static readonly object gate = new();
    static string FilePath => Path.Combine(Xamarin.Essentials.PhoneHooks.DataFolder, "properties.json");

    public Task<IDictionary<string, object>> DeserializePropertiesAsync()
    {
        lock (gate)
        {
            // Newtonsoft gives back whole numbers as long and nested objects as JObject, so values
            // may not come back as the types saved, unlike Android's store, which uses a
            // DataContractSerializer.
            IDictionary<string, object> properties = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                : null;
            return Task.FromResult(properties ?? new Dictionary<string, object>());
        }
    }

    public Task SerializePropertiesAsync(IDictionary<string, object> properties)
    {
        lock (gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath + ".tmp", JsonConvert.SerializeObject(properties, Formatting.Indented));
            File.Move(FilePath + ".tmp", FilePath, overwrite: true);
        }
        return Task.CompletedTask;
    }
}
