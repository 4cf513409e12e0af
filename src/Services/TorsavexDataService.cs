/*
 * IDataService backed by the MonkeyCache Barrel and the shared client. GetPictureToken only reads
 * the cache and returns null when refresh is requested or the entry is missing or expired. It
 * never fetches, and AccountStore requests and saves tokens itself, which are kept for seven days.
 */
using System;
using System.Threading.Tasks;
using NorvoTro.Exceptions;
using NorvoTro.Models;
using MonkeyCache.LiteDB;
using Xamarin.Essentials;

namespace NorvoTro.Services
{
    public class TorsavexDataService : IDataService
    {
        private const string TorsavexPictureTokenKey = "torsavex-picture-token";
        public Task<Person> GetPerson(string id) => TorsavexClient.Default.GetAuthenticatedAsync<Person>($"people/{id}");
        
        public string GetPictureToken(bool refresh = false)
        {
            if (refresh == false && 
                Barrel.Current.Exists(key: TorsavexPictureTokenKey) && 
                !Barrel.Current.IsExpired(key: TorsavexPictureTokenKey))
            {
                return Barrel.Current.Get<string>(key: TorsavexPictureTokenKey);
            }
            return null;
        }

        public void SavePictureToken(string token)
        {
            Barrel.Current.Add(key: TorsavexPictureTokenKey, data: token, expireIn: TimeSpan.FromDays(7));
        }

        /// <summary>
        /// Keyed by URL. It returns a cached copy when that copy is fresh and not forced, or any
        /// cached copy at all when network access is not full internet. Otherwise it fetches,
        /// caches a non-null result for timeToCache and lets fetch errors propagate.
        /// </summary>
        public async Task<T> GetCachedAuthenticated<T>(string url, TimeSpan timeToCache, bool forceRefresh = false)
        {
            if (Barrel.Current.Exists(key: url))
            {
                if ((!Barrel.Current.IsExpired(key: url) && !forceRefresh) ||
                    Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return Barrel.Current.Get<T>(key: url);
                }
            }

            var data = await TorsavexClient.Default.GetAuthenticatedAsync<T>(url);
            if (data != null) Barrel.Current.Add(key: url, data: data, expireIn: timeToCache);
            
            return data;
        }
    }
}
