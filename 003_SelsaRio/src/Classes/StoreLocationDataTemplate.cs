/*
 * Builds the store list shown to the user. Each store becomes a row with its name, position, a
 * short distance label, open or closed state, today's opening hours and a split address. Rows come
 * back sorted by distance, nearest first.
 */
using RestaurantApp.Model;
using SelsaRio.Core;

namespace SelsaRio.Classes
{
    public class StoreLocationDataTemplate
    {
        #region Methods

        public static async Task<List<StoreLocationDataTemplate>> GetStoreLocations(List<StoreObject> storeObjects)
        {
            var storeLocations = new List<StoreLocationDataTemplate>();
            // A null argument fetches all stores from ApplicationManager; an empty list returns an
            // empty result without further work.
            if (storeObjects == null)
                storeObjects = await ApplicationManager.Instance.GetAllStores(true);
            if (storeObjects?.Count == 0)
                return storeLocations;

            storeObjects = storeObjects?.OrderBy(query => query.Distance)?.ToList();

            // DayOfWeek counts Sunday as 0, and store hours are matched against weekDay + 1, so
            // Sunday is looked up as 1 and Saturday as 7.
            int weekDay = Convert.ToInt32(DateTime.Now.DayOfWeek);

            foreach (var store in storeObjects)
            {
                var item            = new StoreLocationDataTemplate();
                item.StoreId        = store.store.StoreID;
                item.StoreName      = store.entity.Name;

                double distance     = store.Distance;
                item.Latitude       = store.location.lat;
                item.Longitude      = store.location.lng;
                // Distance is in kilometres. Above 999 the label is capped at "999km"; a value
                // that rounds above 1 shows whole kilometres; anything else shows metres. Example:
                // 12.4 gives "12km", 1.4 rounds to 1 and gives "1400m", and 0.35 gives "350m".
                if (distance > 999)
                    item.DistanceFromUser = "999km";
                else if (Convert.ToInt32(distance) > 1)
                    item.DistanceFromUser = Convert.ToInt32(distance).ToString() + "km";
                else
                    item.DistanceFromUser = Convert.ToInt32(distance * 1000).ToString() + "m";
                item.DistanceMeters = distance * 1000;

                // StoreOpen and StoreClosed always hold opposite values, and StoreStatus carries
                // the matching label.
                if (StoreBusinessHour.isOpen(store.StoreBusinessHour))
                {
                    item.StoreStatus = "ABERTO";
                    item.StoreClosed = false;
                    item.StoreOpen = true;
                }
                else
                {
                    item.StoreOpen = false;
                    item.StoreClosed = true;
                    item.StoreStatus = "FECHADO";
                }


                // BusinessHours is set only when the store has hours for today and otherwise stays
                // null. The opening time takes the first five characters of TimeOpen and the
                // closing time is formatted as hours:minutes, giving for example "09:00 - 22:30".
                if (store.StoreBusinessHour != null && store.StoreBusinessHour.Count > 0 && store.StoreBusinessHour.Any(q => q.DayOfWeek == (weekDay + 1)))
                {
                    var todayHours = store.StoreBusinessHour.FirstOrDefault(q => q.DayOfWeek == (weekDay + 1));

                    var closeHour = todayHours.GetTimeClose().ToString("hh\\:mm");
                    var openHour = todayHours.TimeOpen.Substring(0, 5);

                    item.BusinessHours = string.Format("{0} - {1}", openHour, closeHour);
                }
                item.City = store.address.City;
                // Removes the zip code text from the street line, since it is shown on its own in
                // CPCodeText; a store without a zip code keeps its street as it is.
                item.Address = string.IsNullOrEmpty(store.address.ZipCode) ? store.address.Street : store.address.Street.Replace(store.address.ZipCode, "");
                // Joins the zip code and its city with a space; a store without a zip code gets
                // text that starts with the space.
                item.CPCodeText = store.address.ZipCode + " " + store.address.ZipCodeCity;

                storeLocations.Add(item);
            }

            storeLocations = storeLocations.OrderBy(x => x.DistanceMeters).ToList();
            

            return storeLocations;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Shared by all instances; GetStoreLocations neither reads nor sets it.
        /// </summary>
        public static List<StoreLocationDataTemplate> StoreLocations { get; set; }
        public bool StoreOpen { get; set; }
        public bool StoreClosed { get; set; }
        public long StoreId { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string DistanceFromUser { get; set; }
        public double DistanceMeters { get; set; }
        public string StoreName { get; set; }
        public string CPCodeText { get; set; }
        public string StoreStatus { get; set; }
        public string BusinessHours { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        #endregion
    }
}
