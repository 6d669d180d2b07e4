/*
 * Carries the preview and current lists of rating detail items, the rating settings and the
 * current period range.
 */
using System.Collections.Generic;

namespace soldaRo.Models
{
    public class RatingDetailContextModel
    {
        public IList<RatingDetailItemModel> PreviewItems { get; set; }

        public IList<RatingDetailItemModel> CurrentItems { get; set; }

        public RatingSettingsModel Settings { get; set; }

        public DateRange CurrentPeriod { get; set; }
    }
}
