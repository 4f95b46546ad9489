// The server's catalogue: product families, products with their ingredients, nutrition values,
// suggestions and upgrades, and menus with their levels and the options (and option prices) of
// each level. The same catalogue is sold in every store.
using RestaurantApp.Model;

namespace RestaurantServer
{
    public partial class Server
    {
        readonly Catalog catalog = Load<Catalog>("catalog.json");

        public List<SectionProductFamilyObject> GetProductFamilies(StoreObject store)
            => catalog.Families.Select(query => ToFamily(query, store)).ToList();

        /// <summary>The product with the id as sold in the store, or null.</summary>
        public SectionProductObject GetProduct(StoreObject store, long productId)
        {
            var product = FindProduct(productId);
            return product == null ? null : ToProduct(product, store);
        }

        /// <summary>The product's ingredients, each a new object with the data's quantity.</summary>
        public List<SectionProductIngredient> GetIngredients(StoreObject store, long productId)
            => (FindProduct(productId)?.Ingredients ?? new()).Select(query => new SectionProductIngredient
            {
                ProductIngredientID = query.IngredientID,
                IngredientType = query.Type,
                Quantity = query.Quantity,
                MaxQuantity = query.MaxQuantity,
                Ingredient = GetProduct(store, query.IngredientID),
            }).ToList();

        /// <summary>The menu's levels, each with its options priced as within the menu; empty for a product that is no menu.</summary>
        public List<MenuLevel> GetMenu(StoreObject store, long productId)
            => (FindProduct(productId)?.Menu ?? new()).Select(query => new MenuLevel
            {
                Level = query.Level,
                Name = query.Name,
                NameSubTitle = query.SubTitle,
                Products = query.Options.Select(option =>
                {
                    var product = GetProduct(store, option.ProductID);
                    product.Price = option.Price;
                    return product;
                }).ToList(),
            }).ToList();

        public List<SectionProductObject> GetSuggestions(StoreObject store, long productId)
            => (FindProduct(productId)?.Suggestions ?? new()).Select(query => GetProduct(store, query)).ToList();

        public List<ProductUpgrade> GetUpgrades(long productId) => Copy(FindProduct(productId)?.Upgrades ?? new());

        Product FindProduct(long productId) => catalog.Products.FirstOrDefault(query => query.ProductID == productId);

        SectionProductFamilyObject ToFamily(Family family, StoreObject store) => new()
        {
            productFamily = new() { ProductFamilyID = family.FamilyID, Published = family.Published },
            productFamilyTranslation = new() { Name = family.Name },
            Products = family.Products.Select(query => GetProduct(store, query)).ToList(),
            SubFamilies = family.SubFamilies.Select(query => ToFamily(query, store)).ToList(),
        };

        SectionProductObject ToProduct(Product product, StoreObject store) => new()
        {
            product = new() { ProductID = product.ProductID, ProductExternalID = product.ExternalID, ProductExternalName = product.ExternalName },
            productTranslation = new() { Name = product.Name, Description = product.Description, SuggestionText = product.SuggestionText },
            productStore = new() { StoreID = store.store.StoreID },
            images = product.Image == null ? new() : new() { new() { ProductImagePath = product.Image } },
            NutritionalValues = product.Nutrition == null ? null : Copy(product.Nutrition),
            Price = product.Price,
            IsMenu = product.IsMenu,
            Store = store,
        };

        class Catalog
        {
            public List<Family> Families { get; set; }
            public List<Product> Products { get; set; }
        }

        class Family
        {
            public long FamilyID { get; set; }
            public string Name { get; set; }
            public bool Published { get; set; } = true;
            public List<long> Products { get; set; } = new();
            public List<Family> SubFamilies { get; set; } = new();
        }

        class Product
        {
            public long ProductID { get; set; }
            public long? ExternalID { get; set; }
            public string ExternalName { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string SuggestionText { get; set; }
            public string Image { get; set; }
            public decimal? Price { get; set; }
            public bool IsMenu { get; set; }
            public List<IngredientLine> Ingredients { get; set; }
            public List<SectionProductNutritionalValue> Nutrition { get; set; }
            public List<MenuStep> Menu { get; set; }
            public List<long> Suggestions { get; set; }
            public List<ProductUpgrade> Upgrades { get; set; }
        }

        class IngredientLine
        {
            public long IngredientID { get; set; }
            public SectionProductIngredient.TypeEnum Type { get; set; }
            public int Quantity { get; set; }
            public int? MaxQuantity { get; set; }
        }

        class MenuStep
        {
            public int Level { get; set; }
            public string Name { get; set; }
            public string SubTitle { get; set; }
            public List<Option> Options { get; set; }
        }

        class Option
        {
            public long ProductID { get; set; }
            public decimal Price { get; set; }
        }
    }
}
