// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes:
// no App Center service here, so every call is written to the console.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) =>
            Console.WriteLine($"appcenter: start {string.Join(", ", services.Select(s => s.Name))}");

        public static void SetUserId(string userId) => Console.WriteLine($"appcenter: user {userId}");
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"analytics: {name}" + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"))));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        /// <summary>
        /// This stub ignores properties and only prints the error, unlike App Center, which sends
        /// the properties with the error report.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"crashes: {exception.GetType().Name}: {exception.Message}");
    }
}
