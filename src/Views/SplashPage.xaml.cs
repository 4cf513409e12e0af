/*
 * Builds the splash screen from its compiled XAML and binds it to a new view model per page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorvoTro.ViewModels;

namespace NorvoTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        readonly SplashViewModel viewModel;
        public SplashPage()
        {
            InitializeComponent();
            // One instance serves as both the field and the binding context.
            BindingContext = viewModel = new SplashViewModel();
        }
    }
}
