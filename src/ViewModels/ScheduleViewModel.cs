/*
 * Loads the timetable at the given URL through the data service's one-hour cache and groups its
 * lessons for a grouped list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorvoTro.Models;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// A timetable grouped per day; the schedule's title becomes the page title.
    /// </summary>
    public class ScheduleViewModel : ListViewModel<Grouping<string, Lesson>>
    {
        private readonly string url;

        public ScheduleViewModel(string url)
        {
            this.url = url;
        }

        protected override async Task<IEnumerable<Grouping<string, Lesson>>> GetItems(bool forceRefresh)
        {
            var schedule = await DataStore.GetCachedAuthenticated<Schedule>(url, TimeSpan.FromHours(1), forceRefresh);
            Title = schedule?.Title;
            // With no data there is nothing to group, so null goes to ListViewModel, which shows
            // "No lessons found". ToGroupedArray runs only when there is data.
            return schedule?.Data == null ? null : await schedule.ToGroupedArray();
        }

        protected override string EmptyMessage => "No lessons found";
    }
}
