/*
 * Carries the values that can be chosen for each OLAP report filter, as one list of
 * FilterItemValueModel per filter dimension, such as sale markets, legal names, waiters,
 * cashboxes, pay types, dish categories, delivery types, weekdays and closing hour. Every property
 * is a plain settable list with no default value. Any dimension that is never assigned therefore
 * stays null, and code reading this model must check for null before iterating a list.
 */
using System.Collections.Generic;

namespace soldaRo.Models.OlapReport
{
    public class OlapFilterValuesModel
    {
        public IList<FilterItemValueModel> SaleMarkets { get; set; }
        public IList<FilterItemValueModel> LegalNames { get; set; }
        public IList<FilterItemValueModel> Conceptions { get; set; }
        public IList<FilterItemValueModel> Waiters { get; set; }
        public IList<FilterItemValueModel> RestorauntGroups { get; set; }
        public IList<FilterItemValueModel> RestaurantSection { get; set; }
        public IList<FilterItemValueModel> Cashboxes { get; set; }
        public IList<FilterItemValueModel> CookingPlaces { get; set; }
        public IList<FilterItemValueModel> PayTypes { get; set; }
        public IList<FilterItemValueModel> DishCategories { get; set; }
        public IList<FilterItemValueModel> OfferTypes { get; set; }
        public IList<FilterItemValueModel> DishDelete { get; set; }
        public IList<FilterItemValueModel> OfferDelete { get; set; }
        public IList<FilterItemValueModel> DeliveryTypes { get; set; }
        public IList<FilterItemValueModel> NomenclotureTypes { get; set; }
        public IList<FilterItemValueModel> Delivery { get; set; }
        public IList<FilterItemValueModel> Storned { get; set; }
        public IList<FilterItemValueModel> Banquet { get; set; }
        public IList<FilterItemValueModel> WeekDays { get; set; }
        public IList<FilterItemValueModel> HourClose { get; set; }
    }
}
