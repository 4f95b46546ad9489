/*
 * Wraps a product ingredient for a bindable row whose quantity is stored inside the wrapped
 * ingredient object, so edits here change that object directly. Setting Quantity or IsSelected
 * clamps the value, stores it and raises change events for every property computed from quantity,
 * which the visibility and price properties then reflect. Two static builders pick the ingredients
 * for a product, either from the product itself or from the matching child of a cart item. One
 * excludes Extra ingredients and the other keeps only those. Button and row sizes are static, so
 * one assignment applies to all instances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RestaurantApp.Model;
using WinRestBooking;
using System.ComponentModel;
using SelsaRio.Core;
using Microsoft.Maui.Controls;
using RestaurantApp;
using WinRestBooking.Unified;

namespace SelsaRio.Classes
{
	class MenuIngredientDataTemplate : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public int ButtonAddHeight => _ButtonAddHeight;
		/// <summary>
		/// Static backing values are shared by every instance; the instance properties above expose
		/// them for binding.
		/// </summary>
		public static int _ButtonAddHeight { get; set; }

		public int ButtonCounterWidth => _ButtonCounterWidth;
		public static int _ButtonCounterWidth { get; set; }

		public int ButtonAddWidth => _ButtonAddWidth;
		public static int _ButtonAddWidth { get; set; }

		public int IngredientRowHeight => _IngredientRowHeight;
		public static int _IngredientRowHeight { get; set; }


		public SectionProductIngredient Ingredient { get; }

		/// <summary>
		/// Goes through Quantity, so with MaxQuantity 0, setting true clamps back to 0 and nothing
		/// changes.
		/// </summary>
		public bool IsSelected { get => Quantity > 0; set { if (value && Quantity <= 0) Quantity = 1; else if (!value && Quantity > 0) Quantity = 0; } }
		public bool ShouldHighlight { get; private set; }
		public int Quantity
		{
			get => Ingredient.Quantity;
			set
			{
				//Validate value
				if (value < 0)
					value = 0;

				// Clamps into 0..MaxQuantity, e.g. with MaxQuantity 3, 5 becomes 3 and -2 becomes
				// 0. A null MaxQuantity compares false and leaves no upper bound.
				if (value > Ingredient.MaxQuantity)
					value = Ingredient.MaxQuantity.Value;

				// Unchanged values return early, so no change events are raised.
				if (value == Ingredient.Quantity)
					return;

				Ingredient.Quantity = value;
				NotifyPropertiesChanged();
			}
		}

		public string Name => Ingredient?.Ingredient?.productTranslation?.Name;
		public ImageSource Image => AndroidMediaManager.GetImageSource(Ingredient?.Ingredient, 0, AndroidMediaManager.ImageSize.Reduced);
		public string PriceString
		{
			get
			{
				if (Ingredient?.Ingredient?.Price is not decimal price)
					return "";

				string priceString = UnifiedUtils.GetCurrencyString(price, CultureInfo: "pt-PT", ShowSign: true);
				return "+" + priceString;
			}
		}
		public string TotalPriceString
		{
			get
			{
				if (Ingredient?.Ingredient?.Price is not decimal price)
					return "";

				// Scales by quantity, e.g. a price of 0.50 with Quantity 3 formats 1.50 before the
				// "+" is prepended.
				string priceString = UnifiedUtils.GetCurrencyString(price * Quantity, CultureInfo: "pt-PT", ShowSign: true);
				return "+" + priceString;
			}
		}


		public bool HighlightVisibility => ShouldHighlight ? true : false;
		public bool IngredientVisibility => HighlightVisibility ? false : true;
		/// <summary>
		/// The name spans both rows whenever the total price is hidden.
		/// </summary>
		public int IngredientNameRowSpan => TotalPriceVisibility ? 1 : 2;
		public bool TotalPriceVisibility => Ingredient.IngredientType == SectionProductIngredient.TypeEnum.Optional && Quantity > 0 && Ingredient?.Ingredient?.Price > 0 ? true : false;
		public bool RemoveVisibility => Ingredient.IngredientType == SectionProductIngredient.TypeEnum.Basic && Quantity == 0;
		public bool CounterRemoveVisibility => Quantity > 0;

		/// <summary>
		/// Matches any ingredient type whose enum name contains "Without" once quantity is at its
		/// maximum.
		/// </summary>
		public bool AddVisibility => (Ingredient.IngredientType.ToString().Contains("Without") && Quantity == Ingredient.MaxQuantity) ||
			(Ingredient.IngredientType == SectionProductIngredient.TypeEnum.Optional && Quantity == 0);
		
		public bool CounterVisibility => Ingredient.IngredientType == SectionProductIngredient.TypeEnum.Optional && Quantity > 0;
		/// <summary>
		/// Hidden only when Quantity equals MaxQuantity; below it, above it or with a null maximum,
		/// the increment shows.
		/// </summary>
		public bool IncrementVisibility => Ingredient.MaxQuantity < Quantity ? true : Ingredient.MaxQuantity == Quantity ? false : true;

		public static List<MenuIngredientDataTemplate> GetIngredients(SectionProductObject productObject, CartItem cartItem)
        {
			if (productObject == null)
                return null;

			List<MenuIngredientDataTemplate> ingredients = null;

			try
            {
				List<SectionProductIngredient> ingredientsList = null;

				if (cartItem == null) ingredientsList = productObject.GetIngredients().ToList();
				else
				{
					// If no child matches, the list stays null, so the Where below throws and the
					// catch returns null.
					CartItem childCartItem = Core.Utils.GetCartItemChilds(cartItem).FirstOrDefault(query => query.ProductId == productObject.product.ProductID);

					if (childCartItem != null)
						ingredientsList = childCartItem.ProductIngredients;
				}

				ingredientsList = ingredientsList.Where(x => x.IngredientType != SectionProductIngredient.TypeEnum.Extra).ToList();

				// Ordering by a bool descending puts Optional ingredients first, so only the first
				// row after ordering can be highlighted, and only if it is Optional.
				ingredients = ingredientsList
					.OrderByDescending(query => query.IngredientType == SectionProductIngredient.TypeEnum.Optional)
					.Select((query, index) =>
							new MenuIngredientDataTemplate(
								query,
								query.IngredientType == SectionProductIngredient.TypeEnum.Optional && index == 0))
					.ToList();
			}
			catch (System.Exception) { }
			return ingredients;
		}

		public static async Task<IEnumerable<MenuIngredientDataTemplate>> GetIngredientsDispatchOrder(SectionProductObject productObject, CartItem cartItem)
        {
			if (productObject == null)
				return null;

			await Task.Yield();

			IEnumerable<MenuIngredientDataTemplate> items = null;

			try
			{
				await Task.Run(() =>
				{
					IEnumerable<SectionProductIngredient> ingredientsList = null;

					if (cartItem == null)
						ingredientsList = productObject.GetIngredients();
					else
					{
						CartItem childCartItem = Core.Utils.GetCartItemChilds(cartItem).FirstOrDefault(query => query.ProductId == productObject.product.ProductID);

						if (childCartItem != null)
							ingredientsList = childCartItem.ProductIngredients;
					}

					// Only Extra ingredients remain, so the Optional test below is always false
					// and no row is highlighted.
					ingredientsList = ingredientsList.Where(x => x.IngredientType == SectionProductIngredient.TypeEnum.Extra);

					// The query stays deferred: each enumeration of the result builds new wrappers
					// over the same ingredient objects.
					items = ingredientsList
						.OrderByDescending(query => query.IngredientType == SectionProductIngredient.TypeEnum.Optional)
						.Select((query, index) =>
								new MenuIngredientDataTemplate(
									query,
									query.IngredientType == SectionProductIngredient.TypeEnum.Optional && index == 0));
				});
			}
			catch (System.Exception)
			{ }

			return items;
		}

		public void NotifyPropertiesChanged()
        {
			// With no subscribers nothing is raised. PriceString and the highlight flags are left
			// out because they do not depend on quantity.
			if (PropertyChanged == null)
				return;

			PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsSelected)));
			PropertyChanged(this, new PropertyChangedEventArgs(nameof(Quantity)));
			PropertyChanged(this, new PropertyChangedEventArgs(nameof(TotalPriceString)));
			PropertyChanged(this, new PropertyChangedEventArgs(nameof(TotalPriceVisibility)));
			PropertyChanged(this, new PropertyChangedEventArgs(nameof(IngredientNameRowSpan)));
			PropertyChanged(this, new PropertyChangedEventArgs(nameof(RemoveVisibility)));
			PropertyChanged(this, new PropertyChangedEventArgs(nameof(CounterRemoveVisibility)));
			PropertyChanged(this, new PropertyChangedEventArgs(nameof(AddVisibility)));
			PropertyChanged(this, new PropertyChangedEventArgs(nameof(CounterVisibility)));
			PropertyChanged(this, new PropertyChangedEventArgs(nameof(IncrementVisibility)));
		}



		public MenuIngredientDataTemplate(SectionProductIngredient ingredient, bool shouldHighlight)
		{
			Ingredient = ingredient;
			ShouldHighlight = shouldHighlight;
		}
	}
}
