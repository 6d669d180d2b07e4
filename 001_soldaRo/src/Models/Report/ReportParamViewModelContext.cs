/*
 * Gives a report field entry view its wrapped field plus delete, edit and move callbacks keyed by
 * Guid.
 */
using System;

namespace soldaRo.Models.Report
{
    public class ReportParamViewModelContext
    {
        public Action<Guid> Delete { get; set; }
        public Action<Guid> Edit { get; set; }
        public Action<Guid, DirectionType> Move { get; set; }
        public ReportFieldWrapper Field { get; set; }
    }
}
