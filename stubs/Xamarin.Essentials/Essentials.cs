// Stand-in for Xamarin.Essentials' device APIs (SecureStorage, Connectivity, Browser, Launcher, TextToSpeech,
// Vibration, DeviceDisplay, AppInfo) with the 1.8.1 reference assembly's signatures. What the phone does with a
// URL, speech or vibration goes through PhoneHooks (set by stubs/Phone); with no hook set it is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>Not part of Xamarin.Essentials: where the stand-in hands things to the phone it runs on.</summary>
    public static class PhoneHooks
    {
        /// <summary>Opens a URL in the phone's browser (Browser.OpenAsync).</summary>
        public static Func<string, Task> Browser;
        /// <summary>Opens a URL with the phone's launcher (Launcher.OpenAsync: tel:, mailto:, ...).</summary>
        public static Func<string, Task> Launcher;
        /// <summary>Speaks a text (TextToSpeech.SpeakAsync).</summary>
        public static Action<string> Speak;
        /// <summary>Vibrates for a duration (Vibration.Vibrate).</summary>
        public static Action<TimeSpan> Vibrate;
        /// <summary>What Connectivity.NetworkAccess reports; set NetworkAccess.None to go offline.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
        /// <summary>What DeviceDisplay.MainDisplayInfo reports (a portrait phone by default).</summary>
        public static DisplayInfo MainDisplayInfo { get; set; } =
            new DisplayInfo(DisplayOrientation.Portrait);
        /// <summary>The folder that holds the phone's files: LocalApplicationData/NorvoTro.</summary>
        public static string DataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "NorvoTro");

        internal static Task Open(Func<string, Task> hook, string kind, string uri)
        {
            if (hook != null) return hook(uri) ?? Task.CompletedTask;
            Console.WriteLine(kind + ": " + uri);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => PhoneHooks.NetworkAccess;
    }

    /// <summary>Kept in a JSON file (LocalApplicationData/NorvoTro/securestorage.json); every task completes synchronously.</summary>
    public static class SecureStorage
    {
        static readonly object gate = new object();
        static string FilePath => Path.Combine(PhoneHooks.DataFolder, "securestorage.json");

        static Dictionary<string, string> Read()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        static void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(PhoneHooks.DataFolder);
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(values, Formatting.Indented));
            if (File.Exists(FilePath)) File.Delete(FilePath);
            File.Move(tmp, FilePath);
        }

        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
            lock (gate) return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Values go into the JSON file as plain text, whereas Xamarin.Essentials encrypts them
            // with the platform keystore or keychain before storing them.
            lock (gate) { var values = Read(); values[key] = value; Write(values); }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (gate)
            {
                var values = Read();
                if (!values.Remove(key)) return false;
                Write(values);
                return true;
            }
        }

    }

    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }
    public enum BrowserTitleMode { Default = 0, Show = 1, Hide = 2 }

    public class BrowserLaunchOptions
    {
        public System.Drawing.Color? PreferredToolbarColor { get; set; }
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchOptions options) => OpenAsync(new Uri(uri), options);

        public static async Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            // The launch options are ignored here, whereas Xamarin.Essentials applies the launch
            // mode, title mode and toolbar colour when it opens the browser.
            await PhoneHooks.Open(PhoneHooks.Browser, "browser", uri.AbsoluteUri).ConfigureAwait(false);
            return true;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            return PhoneHooks.Open(PhoneHooks.Launcher, "launcher", uri);
        }
    }

    public static class TextToSpeech
    {
        public static Task SpeakAsync(string text, CancellationToken cancelToken = default)
        {
            if (string.IsNullOrWhiteSpace(text)) throw new ArgumentNullException(nameof(text));
            cancelToken.ThrowIfCancellationRequested();
            if (PhoneHooks.Speak != null) PhoneHooks.Speak(text); else Console.WriteLine("speech: " + text);
            // The returned task is already complete, whereas Xamarin.Essentials completes it only
            // once the text has been spoken.
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));
        public static void Vibrate(TimeSpan duration)
        {
            if (PhoneHooks.Vibrate != null) PhoneHooks.Vibrate(duration);
            else Console.WriteLine($"vibration: {duration.TotalMilliseconds} ms");
        }
    }

    public enum DisplayOrientation { Unknown = 0, Portrait = 1, Landscape = 2 }
    /// <summary>
    /// Holds only the orientation, whereas the Xamarin.Essentials DisplayInfo also reports width,
    /// height, density and rotation.
    /// </summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(DisplayOrientation orientation) { Orientation = orientation; }
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => PhoneHooks.MainDisplayInfo;
    }

    /// <summary>The app is the NorvoTro assembly (or else the entry assembly); its version is its informational version.</summary>
    public static class AppInfo
    {
        static Assembly App => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "NorvoTro")
            ?? Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string VersionString
        {
            get
            {
                var informational = App.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                return string.IsNullOrEmpty(informational) ? App.GetName().Version.ToString(3) : informational.Split('+')[0];
            }
        }
    }
}
