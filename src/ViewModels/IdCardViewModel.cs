/*
 * Card page state. The constructor sets the title, starts the clock and builds LoadDetails.
 * LoadDetails fetches people/me through the data service's one-day cache and fills the bindable
 * fields. A failure is reported to Crashes and leaves the fields as they were. Time changes only
 * when UpdateClock is called, so the page must keep calling it for the clock to run.
 */
using System;
using Microsoft.AppCenter.Crashes;
using NorvoTro.Authentication;
using NorvoTro.Models;
using Xamarin.Forms;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// The signed-in person's card, with a clock that shows it is live.
    /// </summary>
    public class IdCardViewModel : BaseViewModel
    {
        public IdCardViewModel()
        {
            Title = HomeMenuItem.CreateForType(MenuItemType.IdCard).Title;
            UpdateClock();
            LoadDetails = new Command(async () =>
            {
                // The busy indicator shows only while nothing is loaded yet; once Name is set,
                // later loads update the fields without it.
                IsBusy = Name == null;
                try
                {
                    var person = await DataStore.GetCachedAuthenticated<Person>("people/me", TimeSpan.FromDays(1));
                    Name = person.DisplayName;
                    Mail = person.Mail;
                    EmployeeId = person.EmployeeId;
                    // The user id comes from the stored account, not from the person record.
                    UserId = AccountStore.Default.Username;
                    PhotoUrl = person.PhotoUrl;
                    // The QR image is loaded by URL, so the picture token rides in the query
                    // string and not in a header.
                    QrCodeUrl = new Uri($"https://api.school.example/qrcode/{person.Id}.png?access_token={AccountStore.Default.PictureToken}");
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        public Command LoadDetails { get; }

        /// <summary>
        /// HH gives the 24-hour clock, for example 14:05:09.
        /// </summary>
        public void UpdateClock() => Time = DateTime.Now.ToString("HH:mm:ss");

        string name, mail, userId, employeeId, time;
        Uri photoUrl, qrCodeUrl;

        public string Name { get { return name; } set { SetProperty(ref name, value); } }
        public string Mail { get { return mail; } set { SetProperty(ref mail, value); } }
        public string UserId { get { return userId; } set { SetProperty(ref userId, value); } }
        public string EmployeeId { get { return employeeId; } set { SetProperty(ref employeeId, value); } }
        public string Time { get { return time; } set { SetProperty(ref time, value); } }
        public Uri PhotoUrl { get { return photoUrl; } set { SetProperty(ref photoUrl, value); } }
        public Uri QrCodeUrl { get { return qrCodeUrl; } set { SetProperty(ref qrCodeUrl, value); } }
    }
}
