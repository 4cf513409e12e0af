/*
 * Loads the autocomplete list of all timetables and keeps those of the given kind, or all of them
 * for ScheduleKind.Any. Typing filters the loaded list with each item's own Match and sends no new
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorvoTro.Models;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// The timetables of one kind, filtered on name or description.
    /// </summary>
    public class ScheduleListViewModel : ListViewModel<ScheduleAutoComplete>
    {
        private readonly ScheduleKind kind;

        public ScheduleListViewModel(ScheduleKind kind)
        {
            this.kind = kind;
            // The enum name becomes the page title.
            Title = kind.ToString();
        }

        protected override async Task<IEnumerable<ScheduleAutoComplete>> GetItems(bool forceRefresh)
        {
            var items = await DataStore.GetCachedAuthenticated<ScheduleAutoComplete[]>("schedule/autocomplete", TimeSpan.FromDays(1), forceRefresh);
            return items?.Where(i => kind == ScheduleKind.Any || i.Kind == kind);
        }

        protected override bool Match(ScheduleAutoComplete item, string text) => item.Match(text);

        /// <summary>
        /// Filters the items already loaded against the current SearchText, with no request.
        /// </summary>
        public void FilterAutocomplete() => ShowItems();
    }
}
