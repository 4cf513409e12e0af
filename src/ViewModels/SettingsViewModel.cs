namespace NorvoTro.ViewModels
{
    /// <summary>
    /// Busy keeps the gears animation looping until the cache is cleared.
    /// </summary>
    public class SettingsViewModel : SplashViewModel
    {
        public SettingsViewModel()
        {
            Title = "Settings";
        }
    }
}
