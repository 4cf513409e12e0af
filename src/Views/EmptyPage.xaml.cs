using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NorvoTro.ViewModels;
using NorvoTro.Models;

namespace NorvoTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyPage : ContentPage
    {
        BaseViewModel viewModel;

        /// <summary>
        /// Reached only from menu entries without their own screen; id is their MenuItemType value,
        /// so one page covers them all.
        /// </summary>
        public EmptyPage(int id)
        {
            InitializeComponent();

            // An int not defined in MenuItemType gives its digits as the title instead of a name.
            BindingContext = viewModel = new BaseViewModel
            {
                // Weird hack to have 1 page that can show all empty pages
                Title = ((MenuItemType)id).ToString()
            };
        }
    }
}
