/*
 * Planning list for one user: the user goes into the planning/{user} path, which is read through
 * the data service's one-day cache.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorvoTro.Models;

namespace NorvoTro.ViewModels
{
    public class PlanningViewModel : ListViewModel<PlanningItem>
    {
        private readonly string user;

        public PlanningViewModel(string user)
        {
            this.user = user;
        }

        protected override async Task<IEnumerable<PlanningItem>> GetItems(bool forceRefresh) =>
            await DataStore.GetCachedAuthenticated<PlanningItem[]>($"planning/{user}", TimeSpan.FromDays(1), forceRefresh);

        protected override string EmptyMessage => "No planning found";
    }
}
