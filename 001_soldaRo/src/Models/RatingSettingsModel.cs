/*
 * Settings for one rating: two OLAP fields, Param and Subject, plus filters, title and order.
 */
using System;
using System.Collections.Generic;
using soldaRo.Models.OlapReport;
using Newtonsoft.Json;

namespace soldaRo.Models
{
    public class RatingSettingsModel
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public OlapFieldModel Param { get; set; }

        public OlapFieldModel Subject { get; set; }

        public IList<FilterModel> Filters { get; set; }

        public int Order { get; set; }

        public RatingSettingsModel Copy()
        {
            // The Json.NET round trip gives a deep copy that keeps the same Id.
            return JsonConvert.DeserializeObject<RatingSettingsModel>(JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Assigns each property by reference, so Param, Subject and Filters are shared with the
        /// source afterwards.
        /// </summary>
        public void Map(RatingSettingsModel rating)
        {
            Id = rating.Id;
            Title = rating.Title;
            Param = rating.Param;
            Filters = rating.Filters;
            Order = rating.Order;
            Subject = rating.Subject;
        }
    }
}
