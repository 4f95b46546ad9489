using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RestaurantApp.Model;
using WinRestBooking;
using SelsaRio.Core;
using Microsoft.Maui.Controls;
using RestaurantApp;

namespace SelsaRio.Classes
{
	public class MenuDataTemplate
	{
		public string Name => Menu?.productFamilyTranslation?.Name?.ToUpperInvariant();

		public ImageSource _Image { get; set; }
		/// <summary>
		/// The image is resolved once and cached in _Image.
		/// </summary>
		public ImageSource Image => _Image ??= AndroidMediaManager.GetImageSource(Menu, AndroidMediaManager.ImageSize.Reduced);

		public long? Id => Menu?.productFamily?.ProductFamilyID;
		public SectionProductFamilyObject Menu { get; private set; }
		public bool IsSelected { get; set; } = false;
		/// <summary>
		/// Defaults to Menu. Only the button constructor sets PreviousPage or NextPage, and those
		/// items have no Menu, so their Name and Id are null.
		/// </summary>
		public ItemTypes ItemType { get; private set; }
		public static List<MenuDataTemplate> MenuItems;

		public enum ItemTypes
		{
			Menu,
			PreviousPage,
			NextPage,
		}

		public static async Task<List<MenuDataTemplate>> GetStoreMenus(long StoreId)
		{
			WinRestBookingManager appManager = ApplicationManager.Instance;
			// Each call starts empty, so a failed fetch never returns an earlier call's menus.
			MenuItems = new List<MenuDataTemplate>();

			try
			{
				var productFamilies = appManager.GetProductFamilies(appManager.GetStore(StoreId), false, (int)appManager.CurrentCart.DeliveryType, false, false, false);

				// Only published families that have at least one product become menu entries.
				MenuItems = (productFamilies?
					.Where(query => query.productFamily.Published && query.Products.Count > 0)
					.ToList() ?? Enumerable.Empty<SectionProductFamilyObject>())
					.Select(query => new MenuDataTemplate(query))?
					.ToList();

				// With no families the index throws and is caught, so an empty list is returned
				// with nothing selected. If the fetch itself throws, the empty list is returned.
				MenuItems[0].IsSelected = true;
			}
			catch (System.Exception)
			{
			
			}

			return MenuItems;
		}

		/// <summary>
		/// Use this constructor for menu list data template
		/// </summary>
		/// <param name="menu"></param>
		public MenuDataTemplate(SectionProductFamilyObject menu) => Menu = menu;
		/// <summary>
		/// Use this constructor for Previous and Next Buttons
		/// </summary>
		/// <param name="itemType"></param>
		public MenuDataTemplate(ItemTypes itemType) => ItemType = itemType;
	}
}
