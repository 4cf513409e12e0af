using Xamarin.Essentials;

namespace NorvoTro.ViewModels
{
    /// <summary>
    /// Busy while the splash page shows, with the app's version.
    /// </summary>
    public class SplashViewModel : BaseViewModel
    {
        public SplashViewModel()
        {
            IsBusy = true;
        }

        public string Version => $"Version {AppInfo.VersionString}";
    }
}
