/*
 * Holds the data kept for one server. This covers its address and credentials, display colours and
 * background, and license data. It also keeps OLAP column lists and filter values, global filters,
 * and the saved indicator, rating and report settings with their global display options. Map
 * overwrites this instance with every property of another. Map assigns references, so nested lists
 * and objects end up shared rather than duplicated. DateRange reads CloseHour and
 * IndicatorGlobalSettings.Period from the server settings held by SettingsService.
 */
using System;
using System.Collections.Generic;
using soldaRo.Models.OlapReport;
using soldaRo.Models.Report;

namespace soldaRo.Models
{
    public class ServerSettingsModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public int? Port { get; set; }
        public LicenseInfo LicenseInfo { get; set; }
        public string Pwd { get; set; }
        public string Login { get; set; }
        public string CurrentColor { get; set; }
        public string PreviewColor { get; set; }
        public bool UseHttps { get; set; }
        public int? DayCount { get; set; }
        /// <summary>
        /// When set, DateRange.GetDefaultDateRangeFromPeriod moves default ranges one day back
        /// while the current hour is below this value; with 5, a call at 04:30 yields yesterday's
        /// ranges.
        /// </summary>
        public int? CloseHour { get; set; }
        public bool RoundToCell { get; set; }
        public string BgPath { get; set; }
        /// <summary>
        /// Starts at 0.75; Map overwrites it with the source value.
        /// </summary>
        public double Opacity { get; set; } = 0.75;
        public IList<NomenklaturaItemModel> Nomenklature { get; set; }
        public IList<OlapFieldModel> OlapColumns { get; set; }
        public OlapFilterValuesModel OlapFilterValues { get; set; }
        public IList<OlapFieldModel> OlapDeliveryColumns { get; set; }
        public IList<OlapFieldModel> OlapTransactionsColumns { get; set; }
        public IList<FilterModel> GlobalFilters { get; set; }
        public IList<FilterModel> GlobalRatingsFilters { get; set; }
        public IList<RatingSettingsModel> RatingSettings { get; set; }
        public IList<IndicatorSettingsModel> IndicatorSettings { get; set; }
        public IList<ReportSettingsModel> ReportSettings { get; set; }
        public bool DeleteIndicatorManual { get; set; }
        public bool DeleteRatingsManual { get; set; }
        public bool DeleteReportsManual { get; set; }
        /// <summary>
        /// Its Period is the fallback in DateRange.GetPreviewPeriod and GetNextPeriod, so a null
        /// object here makes those calls throw when no period is passed.
        /// </summary>
        public IndicatorsGlobalSettingsModel IndicatorGlobalSettings { get; set; }
        public RatingDisplaySettingsModel RatingsGlobalSettings { get; set; }

        /// <summary>
        /// Copies all thirty properties, including lists, nested settings and credentials, by
        /// reference, so later edits to a list on either instance are seen by both.
        /// </summary>
        public void Map(ServerSettingsModel model)
        {
            Id = model.Id;
            Name = model.Name;
            Pwd = model.Pwd;
            Login = model.Login;
            CurrentColor = model.CurrentColor;
            PreviewColor = model.PreviewColor;
            Host = model.Host;
            Port = model.Port;
            UseHttps = model.UseHttps;
            DayCount = model.DayCount;
            CloseHour = model.CloseHour;
            RoundToCell = model.RoundToCell;
            LicenseInfo = model.LicenseInfo;
            BgPath = model.BgPath;
            Opacity = model.Opacity;
            Nomenklature = model.Nomenklature;
            OlapColumns = model.OlapColumns;
            OlapFilterValues = model.OlapFilterValues;
            GlobalFilters = model.GlobalFilters;
            IndicatorSettings = model.IndicatorSettings;
            IndicatorGlobalSettings = model.IndicatorGlobalSettings;
            GlobalRatingsFilters = model.GlobalRatingsFilters;
            RatingSettings = model.RatingSettings;
            OlapDeliveryColumns = model.OlapDeliveryColumns;
            ReportSettings = model.ReportSettings;
            RatingsGlobalSettings = model.RatingsGlobalSettings;
            OlapTransactionsColumns = model.OlapTransactionsColumns;
            DeleteIndicatorManual = model.DeleteIndicatorManual;
            DeleteRatingsManual = model.DeleteRatingsManual;
            DeleteReportsManual = model.DeleteReportsManual;
        }
    }
}
