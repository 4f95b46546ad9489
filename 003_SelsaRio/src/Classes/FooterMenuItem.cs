/*
 * Builds the shared list of five footer menu entries and, when an entry is tapped, navigates by
 * matching its localized name against fixed upper-case captions. GetMenuItems must run before
 * MenuItemList is read, because the list is only assigned there.
 */
using SelsaRio.Resources.Localization;
using Microsoft.Maui.Devices;

namespace SelsaRio.Classes;

public class FooterMenuItem
{
    public static List<FooterMenuItem> MenuItemList { get; set; }

    public string MenuImage { get; set; }
    public string MenuName { get; set; }
    public double MenuCellWidth { get; set; }

    public static async Task GetMenuItems()
    {
        // Each call replaces the static list with new instances in this fixed order.
        MenuItemList = new List<FooterMenuItem>
        {
            new FooterMenuItem("menu_home.png", AppResources.Menu_Home),
            new FooterMenuItem("menu_order.png", AppResources.Menu_Order),
            new FooterMenuItem("menu_card.png", AppResources.Menu_Card),
            new FooterMenuItem("menu_challenge.png", AppResources.Menu_Challenge),
            new FooterMenuItem("menu_profile.png", AppResources.Menu_profile)
        };
    }

    public void NavigateToMenuPage()
    {
        // Matching is on the displayed text, so navigation happens only when the localized
        // resource equals one of these literals; any other name does nothing.
        switch (MenuName)
        {
            case "HOME":
                Core.Utils.NavigateToPage(nameof(Pages.HighlightsPage));
                break;

            case "PEDIDOS":
                Core.Utils.NavigateToPage(nameof(Pages.Order.OrdersMapPage));
                break;

            case "CARTÃO":
                Core.Utils.NavigateToPage(nameof(Pages.Card.CardMainPage));
                break;

            case "CUPÕES":
                Core.Utils.NavigateToPage(nameof(Pages.Coupons.CouponsMainPage));
				break;

            case "PERFIL":
                Core.Utils.NavigateToPage(nameof(Pages.Profile.ProfileMainPage));
                break;
        }
    }



    public FooterMenuItem(string menuImage, string menuName)
    {
        MenuImage = menuImage;
        MenuName = menuName;
        // Width is a fixed fraction of the main display width, e.g. 1080 / 13.7 ≈ 78.8.
        MenuCellWidth = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Width / 13.7;
    }
}
