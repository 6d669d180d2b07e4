/*
 * Settings for one indicator: an OLAP field, filters, title, demo flag and display order. Copy and
 * Map differ in depth. Copy rebuilds the whole object through a Json.NET round trip. Map assigns
 * fields from another instance, so Param and Filters become shared with it.
 */
using System;
using System.Collections.Generic;
using soldaRo.Models.OlapReport;
using Newtonsoft.Json;

namespace soldaRo.Models
{
    public class IndicatorSettingsModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public OlapFieldModel Param { get; set; }
        public bool IsDemo { get; set; }
        public int Order { get; set; }
        public IList<FilterModel> Filters { get; set; }

        public IndicatorSettingsModel Copy()
        {
            // The copy keeps the same Id as the source.
            return JsonConvert.DeserializeObject<IndicatorSettingsModel>(JsonConvert.SerializeObject(this));
        }

        public void Map(IndicatorSettingsModel indicator)
        {
            Id = indicator.Id;
            Title = indicator.Title;
            Param = indicator.Param;
            IsDemo = indicator.IsDemo;
            Order = indicator.Order;
            Filters = indicator.Filters;
        }

        public override string ToString()
        {
            return $"{this.Title}:{this.Order}";
        }
    }
}
