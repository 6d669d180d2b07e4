/*
 * Holds a custom date range being picked. It stores one DateRange value and exposes its bounds
 * separately as Start and End. Editing either bound builds a new DateRange that keeps the other
 * bound, and ApplyCommand only closes the modal through BackModalCommand.
 */
using soldaRo.Models;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class SelectCustomPeriodViewModel : BaseViewModel
    {
        public Command ApplyCommand => new Command(() => BackModalCommand.Execute(null));

        private DateRange _dateRange;

        public DateRange DateRange
        {
            set
            {
                if (EqualityComparer<DateRange>.Default.Equals(_dateRange, value)) return;

                _dateRange = value;
                FirePropertyChanged();
                FirePropertyChanged(nameof(Start));
                FirePropertyChanged(nameof(End));
                FirePropertyChanged(nameof(DateRange));
            }
            get => _dateRange;
        }

        public DateTime Start
        {
            get => DateRange.Start;
            set
            {
                if (DateTime.Equals(Start, value)) return;

                // The whole range is replaced, and the DateRange setter raises Start and End along
                // with it.
                DateRange = new DateRange(value, DateRange.End);
                FirePropertyChanged(nameof(Start));
                FirePropertyChanged();
            }
        }

        public DateTime End
        {
            get => DateRange.End;
            set
            {
                if (DateTime.Equals(End, value)) return;

                DateRange = new DateRange(DateRange.Start, value);
                FirePropertyChanged(nameof(End));
                FirePropertyChanged();
            }
        }

        /// <summary>
        /// With no range given, the default runs from midnight of the previous local day to
        /// midnight of the current day; on day D that is D-1 00:00 to D 00:00.
        /// </summary>
        public SelectCustomPeriodViewModel(DateRange? dateRange)
        {
            if (dateRange.HasValue)
            {
                DateRange = dateRange.Value;
                return;
            }
            DateRange = new DateRange(DateTime.Now.Date.AddDays(-1), DateTime.Now.Date);
        }
    }
}
