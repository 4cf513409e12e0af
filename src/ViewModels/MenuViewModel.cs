/*
 * Holds the menu entries in an observable collection, copied from the given sequence when the view
 * model is built.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorvoTro.Models;

namespace NorvoTro.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        public ObservableCollection<HomeMenuItem> MenuItems { get; }

        public MenuViewModel(IEnumerable<HomeMenuItem> menuItems)
        {
            MenuItems = new ObservableCollection<HomeMenuItem>(menuItems);
        }
    }
}
