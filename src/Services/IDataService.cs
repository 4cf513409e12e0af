/*
 * Data access contract: fetch a person, read the cached picture token, and fetch authenticated
 * data through a time-limited cache.
 */
using System;
using System.Threading.Tasks;
using NorvoTro.Models;

namespace NorvoTro.Services
{
    public interface IDataService
    {
        Task<Person> GetPerson(string id);

        string GetPictureToken(bool refresh = false);

        Task<T> GetCachedAuthenticated<T>(string url, TimeSpan timeToCache, bool forceRefresh = false);
    }
}
