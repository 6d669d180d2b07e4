/*
 * Gives a report item view its settings and delete, edit, copy and move callbacks keyed by Guid.
 */
using System;

namespace soldaRo.Models.Report
{
    public class ReportItemViewModelContext
    {
        public ReportSettingsModel Settings { get; set; }
        public Action<Guid> Delete { get; set; }
        public Action<Guid> Edit { get; set; }
        public Action<Guid> Copy { get; set; }
        public Action<Guid, DirectionType> Move { get; set; }
    }
}
