using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorvoTro.Models;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// The people list, filtered on name, personal title or department.
    /// </summary>
    public class StaffViewModel : ListViewModel<Person>
    {
        protected override async Task<IEnumerable<Person>> GetItems(bool forceRefresh) =>
            await DataStore.GetCachedAuthenticated<Person[]>("people", TimeSpan.FromDays(1), forceRefresh);

        protected override bool Match(Person item, string text) => item.Match(text);

        public void FilterUsers() => ShowItems();
    }
}
