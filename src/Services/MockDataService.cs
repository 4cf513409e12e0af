/*
 * IDataService implementation with fixed data. GetPerson always gives Person.Mock, the picture
 * token is a constant string, and cached fetches throw NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using NorvoTro.Models;

namespace NorvoTro.Services
{
    public class MockDataService : IDataService
    {
        public Task<T> GetCachedAuthenticated<T>(string url, TimeSpan timeToCache, bool forceRefresh = false)
        {
            throw new NotSupportedException();
        }

        public Task<Person> GetPerson(string id)
        {
            return Task.FromResult(Person.Mock());
        }

        public string GetPictureToken(bool refresh = false)
        {
            return "fake";
        }
    }
}
