using System;
using NorvoTro.Models;
using Xamarin.Forms;

namespace NorvoTro.Views
{
    /// <summary>
    /// Lists the schedule kinds; a tap opens the timetables of that kind.
    /// </summary>
    public class ScheduleCategoryPage : ContentPage
    {
        public ScheduleCategoryPage()
        {
            Title = "Schedules";

            var listView = new ListView
            {
                ItemsSource = Enum.GetValues(typeof(ScheduleKind))
            };
            listView.ItemSelected += async (sender, e) =>
            {
                if (!(e.SelectedItem is ScheduleKind kind)) return;

                await Navigation.PushAsync(new ScheduleListPage(kind));

                // Manually deselect item
                listView.SelectedItem = null;
            };

            Content = listView;
        }
    }
}
