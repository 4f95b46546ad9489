// Stand-in for the restaurant chain's client library: the stores and their catalogue, as the server
// sends them (see Server/).
using RestaurantServer;

namespace RestaurantApp.Model
{
    public class PaymentMethodStore
    {
        public enum PayMethodType
        {
            ONLINE,
            MBWAY,
            SIBS_CARD,
        }

        public PayMethodType MethodType { get; set; }
        public string MethodName { get; set; }
    }

    public class StoreBusinessHour
    {
        /// <summary>1 is Sunday, 7 is Saturday.</summary>
        public int DayOfWeek { get; set; }
        public string TimeOpen { get; set; }
        public string TimeClose { get; set; }

        public TimeSpan GetTimeClose() => TimeSpan.Parse(TimeClose);

        /// <summary>True when one of the hours is for today and the time now lies between its opening and closing.</summary>
        public static bool isOpen(List<StoreBusinessHour> businessHours)
        {
            var now = DateTime.Now;
            return businessHours?.Any(query => query.DayOfWeek == (int)now.DayOfWeek + 1
                && TimeSpan.Parse(query.TimeOpen) <= now.TimeOfDay && now.TimeOfDay < query.GetTimeClose()) == true;
        }
    }

    public class StoreObject
    {
        public StoreInfo store { get; set; }
        public EntityInfo entity { get; set; }
        public LocationInfo location { get; set; }
        public AddressInfo address { get; set; }
        public List<StoreBusinessHour> StoreBusinessHour { get; set; } = new();
        public List<PaymentMethodStore> PaymentMethods { get; set; } = new();

        /// <summary>Kilometres from the location last given to Manager.SetLocation (0 without one).</summary>
        public double Distance { get; set; }

        public bool isOpen => Model.StoreBusinessHour.isOpen(StoreBusinessHour);

        public class StoreInfo
        {
            public long StoreID { get; set; }
            public bool TakeAway { get; set; }
            public bool OrderRestaurant { get; set; }
        }

        public class EntityInfo
        {
            public string Name { get; set; }
        }

        public class LocationInfo
        {
            public double lat { get; set; }
            public double lng { get; set; }
        }

        public class AddressInfo
        {
            public string Street { get; set; }
            public string City { get; set; }
            public string ZipCode { get; set; }
            public string ZipCodeCity { get; set; }
        }
    }

    public class SectionProductNutritionalValue
    {
        public enum ItemValueTypesEnum
        {
            Energia,
            Gordura,
            ACGordos,
            HidratosCarbono,
            Acucares,
            Proteinas,
            Sal,
        }

        public ItemValueTypesEnum ItemValueType { get; set; }
        public string Name { get; set; }
        public decimal Value { get; set; }
    }

    public class SectionProductIngredient
    {
        public enum TypeEnum
        {
            Basic,
            Optional,
            Extra,
            Add,
            Remove,
            ToAdd,
            ToAddInModify,
        }

        public long ProductIngredientID { get; set; }
        public int Quantity { get; set; }
        public int? MaxQuantity { get; set; }
        public TypeEnum IngredientType { get; set; }
        public SectionProductObject Ingredient { get; set; }
    }

    public class MenuLevel
    {
        public int Level { get; set; }
        public string Name { get; set; }
        public string NameSubTitle { get; set; }
        public List<SectionProductObject> Products { get; set; } = new();
    }

    public class ProductUpgrade
    {
        public long ProductUpgradeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Action { get; set; }
    }

    public class SectionProductObject
    {
        public ProductInfo product { get; set; }
        public ProductTranslationInfo productTranslation { get; set; }
        public ProductStoreInfo productStore { get; set; }
        public List<ProductImage> images { get; set; } = new();
        public List<SectionProductNutritionalValue> NutritionalValues { get; set; }

        /// <summary>The id of the cart line this object was last added as (0 before it is added).</summary>
        public int Id { get; set; }
        public decimal? Price { get; set; }
        public bool IsMenu { get; set; }
        public int? SuggestionOfferQuantity { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public StoreObject Store { get; set; }

        /// <summary>The product's ingredients, new objects on every call (a change to one stays with it).</summary>
        public IEnumerable<SectionProductIngredient> GetIngredients() => Server.Current.GetIngredients(Store, product.ProductID);

        /// <summary>True when the product has ingredients (of one of the types, when given).</summary>
        public bool HasIngredients(IEnumerable<long> types = null)
            => GetIngredients().Any(query => types == null || types.Contains((long)query.IngredientType));

        /// <summary>The levels of the menu as sold in the store; empty for a product that is no menu.</summary>
        public IEnumerable<MenuLevel> GetMenu(long storeId, bool refresh = false)
            => Server.Current.GetMenu(Store?.store.StoreID == storeId ? Store : Server.Current.GetStore(storeId), product.ProductID);

        public IEnumerable<SectionProductObject> GetSuggestions(bool refresh) => Server.Current.GetSuggestions(Store, product.ProductID);

        public IEnumerable<ProductUpgrade> GetProductUpgradeList() => Server.Current.GetUpgrades(product.ProductID);

        /// <summary>The product's first upgrade, or null.</summary>
        public ProductUpgrade GetProductUpgradeObject() => GetProductUpgradeList().FirstOrDefault();

        /// <summary>What the upgrade costs more than this product, or null without one.</summary>
        public decimal? GetProductUpgradeValueDiference()
        {
            var upgrade = GetProductUpgradeObject();
            return upgrade == null ? null : Server.Current.GetProduct(Store, upgrade.ProductUpgradeID)?.Price - Price;
        }

        public class ProductInfo
        {
            public long ProductID { get; set; }
            public long? ProductExternalID { get; set; }
            public string ProductExternalName { get; set; }
        }

        public class ProductTranslationInfo
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string SuggestionText { get; set; }
        }

        public class ProductStoreInfo
        {
            public long StoreID { get; set; }
        }

        public class ProductImage
        {
            public string ProductImagePath { get; set; }
        }
    }

    public class SectionProductFamilyObject
    {
        public FamilyInfo productFamily { get; set; }
        public FamilyTranslationInfo productFamilyTranslation { get; set; }
        public List<SectionProductObject> Products { get; set; } = new();
        public List<SectionProductFamilyObject> SubFamilies { get; set; } = new();

        public class FamilyInfo
        {
            public long ProductFamilyID { get; set; }
            public bool Published { get; set; }
        }

        public class FamilyTranslationInfo
        {
            public string Name { get; set; }
        }
    }
}
