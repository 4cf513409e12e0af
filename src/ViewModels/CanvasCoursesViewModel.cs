/*
 * Course list state: courses come from canvas/courses through the data service's one-day cache,
 * and a search text does not narrow them, because Match is not overridden.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorvoTro.Models;

namespace NorvoTro.ViewModels
{
    public class CanvasCoursesViewModel : ListViewModel<CanvasCourse>
    {
        protected override async Task<IEnumerable<CanvasCourse>> GetItems(bool forceRefresh) =>
            await DataStore.GetCachedAuthenticated<CanvasCourse[]>("canvas/courses", TimeSpan.FromDays(1), forceRefresh);

        protected override string EmptyMessage => "No canvas courses found";
    }
}
