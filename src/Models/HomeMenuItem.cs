/*
 * Lists the menu entries and builds a menu item for each one, giving it a title and an icon glyph.
 */
using Xamarin.Forms;

namespace NorvoTro.Models
{
    public enum MenuItemType
    {
        Account,
        Announcements,
        AnnouncementsEmployees,
        Canvas,
        Employees,
        Groups,
        HelloTalent,
        IdCard,
        News,
        Planning,
        Results,
        Schedule,
        Settings,
        Splash
    }

    /// <summary>
    /// Title defaults to the enum name, so MenuItemType.Schedule gives Schedule.
    /// </summary>
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Fallback glyph, also set by CreateForType, for any type the switch leaves unchanged.
        /// </summary>
        public string Icon { get; set; } = "\uF0C8";


        /// <summary>
        /// Starts from the enum name and the fallback glyph, then lets the switch replace the icon
        /// and, for three types, the title. Announcements and AnnouncementsEmployees share one icon
        /// and differ only by title.
        /// </summary>
        internal static HomeMenuItem CreateForType(MenuItemType type)
        {
            var menuItem = new HomeMenuItem { Id = type, Title = type.ToString(), Icon = "\uF0C8" };
            switch (type)
            {
                case (MenuItemType.Account):
                    menuItem.Icon = "\uF084";
                    break;
                case (MenuItemType.Announcements):
                    menuItem.Icon = "\uF0A1";
                    break;
                case (MenuItemType.AnnouncementsEmployees):
                    menuItem.Icon = "\uF0A1";
                    menuItem.Title = "empl. Announcements";
                    break;
                case (MenuItemType.Canvas):
                    menuItem.Icon = "\uF19C";
                    break;
                case (MenuItemType.Employees):
                    menuItem.Icon = "\uF0C0";
                    break;
                case (MenuItemType.Groups):
                    menuItem.Icon = "\uF500";
                    break;
                case (MenuItemType.HelloTalent):
                    menuItem.Icon = "\uF277";
                    menuItem.Title = "Hello Talent";
                    break;
                case (MenuItemType.IdCard):
                    menuItem.Icon = "\uF2BB";
                    menuItem.Title = "Melviro card";
                    break;
                case (MenuItemType.Planning):
                    menuItem.Icon = "\uF0CB";
                    break;
                case (MenuItemType.News):
                    menuItem.Icon = "\uF1EA";
                    break;
                case (MenuItemType.Results):
                    menuItem.Icon = "\uF19D";
                    break;
                case (MenuItemType.Schedule):
                    menuItem.Icon = "\uF073";
                    break;
                case (MenuItemType.Settings):
                    menuItem.Icon = "\uF085";
                    break;
                // Splash keeps the fallback glyph and the enum name; so does any value without a
                // case.
                case (MenuItemType.Splash):

                    break;
            }
            return menuItem;
        }
    }
}
