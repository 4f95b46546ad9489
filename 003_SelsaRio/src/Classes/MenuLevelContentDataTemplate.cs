/*
 * Exposes one combined menu level's title and its products as display templates.
 */
using SelsaRio.Pages.Order;
using System.Linq;

namespace SelsaRio.Classes
{
	public class MenuLevelContentDataTemplate
	{
		public OrderChosenMenuPage.CombinedMenuLevel MenuLevel { get; set; }

		public string LevelTitle => MenuLevel.MenuLevel.Name;

		/// <summary>
		/// Rebuilt on every read, skipping entries without a product.
		/// </summary>
		public List<MenuPageContentDataTemplate> Products => MenuLevel.MenuLevel.Products
			.Where(query => query.product != null)
			.Select(query => new MenuPageContentDataTemplate(query))
			.ToList();



		public MenuLevelContentDataTemplate(OrderChosenMenuPage.CombinedMenuLevel level)
		{
			MenuLevel = level;
		}
	}
}
