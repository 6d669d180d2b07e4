/*
 * Settings for one report: title, filters, report type, order, and lists of grouping and summary
 * fields, each wrapped with its own order and Id.
 */
using System;
using System.Collections.Generic;
using soldaRo.Models.OlapReport;
using Newtonsoft.Json;

namespace soldaRo.Models.Report
{
    public class ReportSettingsModel
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public IList<FilterModel> Filters { get; set; }

        /// <summary>
        /// Groups and Summary start as empty lists, while Filters has no initializer and stays null
        /// until it is set.
        /// </summary>
        public IList<ReportFieldWrapper> Groups { get; set; } = new List<ReportFieldWrapper>();

        public IList<ReportFieldWrapper> Summary { get; set; } = new List<ReportFieldWrapper>();

        public OlapReportType ReportType { get; set; }

        public int Order { get; set; }

        public ReportSettingsModel Copy()
        {
            // A deep copy through Json.NET that keeps the Id and all list contents.
            return JsonConvert.DeserializeObject<ReportSettingsModel>(JsonConvert.SerializeObject(this));
        }

        public void Map(ReportSettingsModel report)
        {
            // Assigns references, so the lists become shared with the source report.
            Id = report.Id;
            Title = report.Title;
            Filters = report.Filters;
            Order = report.Order;
            Groups = report.Groups;
            Summary = report.Summary;
            ReportType = report.ReportType;
        }
    }
}
