/*
 * Unlike the other lists, the search text goes into the request, so each load asks for the current
 * keywords. The default Match then keeps every result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorvoTro.Models;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// Hello Talent profiles that match the keywords in SearchText.
    /// </summary>
    public class SharepointSearchViewModel : ListViewModel<SpProfile>
    {
        private readonly bool includeStudents;

        public SharepointSearchViewModel(bool includeStudents)
        {
            this.includeStudents = includeStudents;
            Title = "Hello Talent";
        }

        /// <summary>
        /// The keywords are escaped and the flag is written as true or false. For example, "a b"
        /// with students gives sharepoint/search?query=a%20b&amp;students=true.
        /// </summary>
        protected override async Task<IEnumerable<SpProfile>> GetItems(bool forceRefresh) =>
            await DataStore.GetCachedAuthenticated<SpProfile[]>(
                $"sharepoint/search?query={Uri.EscapeDataString(SearchText ?? "")}&students={(includeStudents ? "true" : "false")}",
                TimeSpan.FromHours(1), forceRefresh);

        protected override string EmptyMessage => "No profiles found";
    }
}
