/*
 * Drives one product's order-customization page: it turns the product's menu levels into page and
 * level collections, adds a product straight to the cart and goes back when there is nothing to
 * choose, and keeps the cart count, finalize state and price label current. A level item that
 * needs its own choices is opened as another instance of this page, flagged as a submenu and given
 * the item as Tag. When that page completes, its MenuCompleted event hands the chosen products
 * back to the page that opened it. The handler detaches itself and stores the result on the page
 * holding that item. Cart lines form a tree through ParentId.
 */
using RestaurantApp;
using RestaurantApp.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System.Collections.ObjectModel;
using SelsaRio.Core;
using WinRestBooking.Unified;
using SelsaRio.Classes;

namespace SelsaRio.Pages.Order;

[global::Microsoft.Maui.Controls.Xaml.XamlFilePath("Pages\\Order\\OrderChosenMenuPage.xaml")]
public partial class OrderChosenMenuPage : ContentPage, IQueryAttributable
{
	#region Vars and stuff


	private string _RestaurantCity;
	private string _RestaurantAddress;

	public string RestaurantCity
	{
		get => _RestaurantCity;
		set
		{
			_RestaurantCity = value;
			OnPropertyChanged();
		}
	}
	public string RestaurantAddress
	{
		get => this._RestaurantAddress;
		set
		{
			this._RestaurantAddress = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Static, so it is shared by every instance; the auto-add shortcut in LoadMenuLevels sets it
	/// after asking to navigate back.
	/// </summary>
	public static bool ProductAdded { get; set; }

	private ImageSource _ChosenMenuImage;

	public ImageSource ChosenMenuImage
	{
		get => _ChosenMenuImage;
		set
		{
			_ChosenMenuImage = value;
			OnPropertyChanged();
		}
	}

	private string _MenuLevelTitle;
	public string MenuLevelTitle
	{
		get => _MenuLevelTitle;
		set
		{
			_MenuLevelTitle = value;
			OnPropertyChanged();
		}
	}
	public string _TotalPriceValueText;
	public string TotalPriceValueText
	{
		get => _TotalPriceValueText;
		set
		{
			_TotalPriceValueText = value;
			OnPropertyChanged();
		}
	}


	public bool _FinalizeButtonIsEnabled;
	public bool FinalizeButtonIsEnabled
	{
		get => _FinalizeButtonIsEnabled;
		set
		{
			// Unlike the other properties, change notification is raised only when the value
			// actually changes.
			if (_FinalizeButtonIsEnabled != value)
			{
				_FinalizeButtonIsEnabled = value;
				OnPropertyChanged(nameof(FinalizeButtonIsEnabled));
			}
		}
	}
	public string _CartItemsCount;
	public string CartItemsCount
	{
		get => _CartItemsCount;
		set
		{
			_CartItemsCount = value;
			OnPropertyChanged("CartItemsCount");
		}
	}


	public bool IngredientCustomizationAsked { get; set; }
	/// <summary>
	/// On a submenu page, the content item of the opening page that led here;
	/// PageMenuCompletedEvent uses it to find which page of the opener receives the result.
	/// </summary>
	public MenuPageContentDataTemplate Tag { get; set; }
	/// <summary>
	/// Set elsewhere and consumed once by CheckForPendingSubmenu, which clears it.
	/// </summary>
	private MenuPageContentDataTemplate SelectedContent { get; set; }
	/// <summary>
	/// Raised with the selected products; the handler casts the sender back to OrderChosenMenuPage.
	/// </summary>
	public event EventHandler<IEnumerable<SectionProductObject>> MenuCompleted;

	/// <summary>
	/// The cart line that has the Id of ProductObject (the line being edited), or null.
	/// </summary>
	private CartItem CartItem => ApplicationManager.Instance.CurrentCart.Lines.FirstOrDefault(query => { return query.Id == ProductObject.Id; });
	private List<MenuIngredientDataTemplate> ChosenProductIngredients { get; set; }
	private List<NutricionalInfoDataTemplate> ProductNutricionalInfo { get; set; }
	public List<CombinedMenuLevel> MenuLevels { get; set; }
	private ObservableCollection<MenuPageContentDataTemplate> CurrentProductsMenuList { get; set; }
	private List<SectionProductObject> PromotionSelectedProducts { get; set; }
	private DataTemplateCollection<MenuLevelDataTemplate> MenuLevelsCollection { get; set; }
	private ObservableCollection<MenuPageDataTemplate> MenuPagesCollection { get; set; }
	public int SelectedLevelIndex { get; set; }
	public bool IsGoBack { get; set; }
	#endregion
	private async void LoadMenuLevels()
	{
		// Returns control to the caller before the level building starts; UI-bound changes below
		// are posted through Dispatcher.Dispatch.
		await Task.Yield();

		// A single non-menu level holding one product means there is nothing to customize, so the
		// product is added with quantity 1 and the page leaves.
		var menuTemplates = MenuLevelDataTemplate.GetMenuLevels(ProductObject);
		//Product without menu or ingredients so add and go back to menu.
		if (menuTemplates.Count == 1 && menuTemplates[0].NotMenuLevel && menuTemplates[0].MenuLevel.Products.Count == 1)
		{
			ApplicationManager.Instance.CurrentCart.Add(ProductObject, 1, out _, out _, out _, out _, out _);
			Dispatcher.Dispatch(async () =>
			{
				Utils.NavigateToPage("..");
				ProductAdded = true;
			});

			return;
		}

		Dispatcher.Dispatch(() =>
		{
			ChosenMenuImage = AndroidMediaManager.GetImageSource(ProductObject.images?.FirstOrDefault()?.ProductImagePath, AndroidMediaManager.ImageSize.Reduced);

		});

		// Keeps the first level always, and later levels only when they offer a choice. Example:
		// main, drinks (one plain product), sides (three products) keeps main and sides; drinks
		// stays only if its single product is a menu or has ingredients.
		MenuLevels = menuTemplates.Select(query => { return query.MenuLevel; }).Where((query, index) => { return (index == 0 || query.Products?.Count != 1 || (query.Products?.Count == 1 && (query.Products.First().IsMenu || query.Products.First().GetIngredients()?.Count() > 0))); }).Select(query => { return new CombinedMenuLevel(query); }).ToList();
		var cartLines = ApplicationManager.Instance.CurrentCart.Lines;
		List<CartItem> cartItems = null;
		var levelSelectedProducts = new List<List<SectionProductObject>>();

		// The product itself is attached only to the first page, or to a later level whose
		// MenuLevel is null.
		var menuPages = MenuLevels.Select((query, index) => { return new MenuPageDataTemplate((index > 0 && query.MenuLevel != null) ? null : ProductObject, query.MenuLevel, query.Count, cartItems?.ElementAtOrDefault(index), PromotionSelectedProducts ?? levelSelectedProducts.ElementAtOrDefault(index)); }).ToList();

		MenuPagesCollection = new DataTemplateCollection<MenuPageDataTemplate>(menuPages);
		MenuLevelsCollection = new DataTemplateCollection<MenuLevelDataTemplate>(menuTemplates);

		// Runs only after both collections are assigned, since it works from them.
		Dispatcher.Dispatch(ApplyCurrentMenuLevel);
	}

	private void UpdateTotalPriceAndCount()
	{
		CartItemsCount = Convert.ToInt32(ApplicationManager.Instance.CurrentCart.Count).ToString();
		// Only top-level lines (no ParentId) count, so submenu child lines alone never enable
		// finalizing.
		FinalizeButtonIsEnabled = ApplicationManager.Instance.CurrentCart.Lines.Where(query => query.ParentId == null).Any();

		// Without pages, only the count and finalize state are refreshed.
		if (MenuPagesCollection == null || !MenuPagesCollection.Any())
			return;



		var currentPageContents = MenuPagesCollection.SelectMany(query => query.PageContentsCollection).Where(query => query.IsSelected).ToList();
		var currentIngredients = MenuLevelsCollection.SelectMany(query => query.Ingredients);

		// The shown price is the whole cart total; the label is also set directly besides the
		// bound property.
		TotalPriceValueText = UnifiedUtils.GetCurrencyString(ApplicationManager.Instance.CurrentCart?.Total);
		TotalPrice_Label.Text = TotalPriceValueText;

		decimal total = currentPageContents.Where(query => query.ContentType.ToString().Contains("Product"))
			.Select(query => (query.Product.Price ?? 0) * query.Quantity).Concat(currentIngredients.Select(query => (query.Ingredient.Price ?? 0) * query.Quantity))
			.Concat(currentPageContents.Where(query => query.ContentType.ToString().Contains("Suggestion")).SelectMany(query => query.SelectedSuggestions.Select(subquery => (subquery.Key.Price ?? 0) * subquery.Value))).Sum();

		total += ProductObject?.Price ?? 0;
		currentPageContents.SelectMany(query => query.SelectedSuggestions).Sum(query => query.Value);
	}

	private void PageMenuCompletedEvent(object sender, IEnumerable<SectionProductObject> e)
	{
		var subMenuPage = sender as OrderChosenMenuPage;

		subMenuPage.MenuCompleted -= PageMenuCompletedEvent; //Remove this event for dispose the page normaly

		var selectedMenuContent = subMenuPage.Tag;
		// The opener page is the one whose contents include the item that opened the submenu; if
		// none does, targetIndex is -1 and the result is dropped.
		var targetPage = MenuPagesCollection.FirstOrDefault(query => { return query.PageContentsCollection.Contains(selectedMenuContent); });
		int targetIndex = MenuPagesCollection.IndexOf(targetPage);
		if (targetIndex >= 0)
		{
			MenuPagesCollection[targetIndex].SelectedSubItems = e?.ToList();
			// Keyed by the submenu's product id, replacing any earlier selection on that page.
			MenuPagesCollection[targetIndex].DictionarySelectedSubItems = new Dictionary<long, IEnumerable<SectionProductObject>> { { subMenuPage.ProductObject.product.ProductID, e?.ToList() } };
			if (e == null)
			{
				//No menu was returned when the user back without seleting any sub item.
				MenuPagesCollection[targetIndex].PageContentsCollection.FirstOrDefault(query => (query.IsSelected)).IsSelected = false;
			}
		}
		// Only submenu pages continue to a further step of the same item.
		if (subMenuPage.isSubMenu)
		{
			//Now check if the product has another submenu to open in the same page.

			this.GoNextStep(selectedMenuContent);
		}
	}

	/// <summary>
	/// Get the id of the top cart line that the given cart line belongs to
	/// </summary>
	private int GetMenuParentLine(Cart cart, int? lineId)
	{
		var cartLine = cart.Lines.FirstOrDefault(query => query.Id == lineId);
		if (cartLine == null)
		{
			return -1;
		}
		if (cartLine.ParentId == null)
		{
			return cartLine.Id;
		}
		return GetMenuParentLine(cart, cartLine.ParentId);
	}

	private void SetLineIngredient(CartItem line, IEnumerable<SectionProductIngredient> ingredients)
	{
		// With no ingredients given, the line's quantities are left as they are.
		if (ingredients == null || ingredients.Count() == 0)
		{
			return;
		}
		foreach (var ingredient in line.ProductIngredients)
		{
			// Ingredients missing from the given list are set to 0, so the list fully replaces the
			// line's quantities: line {A:1, B:2} with given {B:3} becomes {A:0, B:3}.
			ingredient.Quantity = ingredients.FirstOrDefault(query => (query.ProductIngredientID == ingredient.ProductIngredientID))?.Quantity ?? 0;
		}
	}

	private bool CheckForPendingSubmenu()
	{
		if (SelectedContent == null)
		{
			return false;
		}
		// The menu is looked up for the product's own store.
		var productMenu = this.SelectedContent.Product.GetMenu(SelectedContent.Product.productStore.StoreID);
		var newPage = new OrderChosenMenuPage();

		newPage.MenuCompleted += PageMenuCompletedEvent;
		newPage.Tag = SelectedContent;
		newPage.isSubMenu = true;
		newPage.ProductObject = SelectedContent.Product;
		// Cleared before the check below, so a second call returns false even when no page was
		// pushed.
		this.SelectedContent = null;

		//Check if the product is a Unique product without Menu or suggestions.
		var nothingToChoose = productMenu.All(menu => { return menu.Products.Count == 1 && menu.Products.All(product => { return !product.HasIngredients() && !(product.GetSuggestions(false)?.Any() ?? false) && (!product.GetMenu(product.productStore.StoreID)?.Any() ?? true); }); });
		if (nothingToChoose)
		{
			return false;
		}

		// Pushed without animation on the dispatcher; the caller gets true at once, before the
		// push completes.
		Dispatcher.Dispatch(async () =>
		{
			await Navigation.PushAsync(newPage, false);
		});

		return true;
	}
}
