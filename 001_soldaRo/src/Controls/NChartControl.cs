/*
 * Exposes chart data and display options as bindable properties on a Xamarin.Forms view, which
 * holds no drawing logic of its own. Every property follows one pattern: a static BindableProperty
 * registered with two-way binding, and a wrapper that returns early on an equal value, stores
 * through SetValue, and then raises PropertyChanged by name. XAML bindings write through SetValue
 * directly and skip these wrappers, so the early return and the explicit notification run only
 * when code assigns the property.
 */
using System.Collections.Generic;
using soldaRo.Models;
using Xamarin.Forms;

namespace soldaRo.Controls
{
    public class NChartControl : View
    {
        /// <summary>
        /// Series for the current period. It has two-way binding, so a value the view sets is
        /// pushed back to the bound source. The default is null.
        /// </summary>
        public static readonly BindableProperty CurrentDataProperty = BindableProperty.Create(nameof(CurrentData),
           typeof(IList<ChartDataModel>), typeof(IList<ChartDataModel>), default(IList<ChartDataModel>), BindingMode.TwoWay);
        public IList<ChartDataModel> CurrentData
        {
            get => (IList<ChartDataModel>)GetValue(CurrentDataProperty);
            set
            {
                // Object.Equals compares lists by reference when the list type does not override
                // Equals, as with List<T>. A new list holding the same items therefore counts as a
                // change. Adding to or removing from the same list instance does not.
                if (Equals(CurrentData, value)) return;
                SetValue(CurrentDataProperty, value);
                OnPropertyChanged(nameof(CurrentData));
            }
        }

        /// <summary>
        /// Second series for comparison, with the same binding mode, null default and
        /// reference-equality rule as CurrentData.
        /// </summary>
        public static readonly BindableProperty PreviewDataProperty = BindableProperty.Create(nameof(PreviewData),
           typeof(IList<ChartDataModel>), typeof(IList<ChartDataModel>), default(IList<ChartDataModel>), BindingMode.TwoWay);
        public IList<ChartDataModel> PreviewData
        {
            get => (IList<ChartDataModel>)GetValue(PreviewDataProperty);
            set
            {
                if (Equals(PreviewData, value)) return;
                SetValue(PreviewDataProperty, value);
                OnPropertyChanged(nameof(PreviewData));
            }
        }

        /// <summary>
        /// Defaults to true. A view created without a binding therefore starts in line mode.
        /// </summary>
        public static readonly BindableProperty IsLineModeProperty = BindableProperty.Create(nameof(IsLineMode),
           typeof(bool), typeof(bool), true, BindingMode.TwoWay);
        public bool IsLineMode
        {
            get { return (bool)GetValue(IsLineModeProperty); }
            set
            {
                if (this.IsLineMode == value) return;
                SetValue(IsLineModeProperty, value);
                OnPropertyChanged(nameof(IsLineMode));
            }
        }

        /// <summary>
        /// Also defaults to true, unlike the three flags that follow.
        /// </summary>
        public static readonly BindableProperty IsRatingProperty = BindableProperty.Create(nameof(IsRating),
           typeof(bool), typeof(bool), true, BindingMode.TwoWay);
        public bool IsRating
        {
            get { return (bool)GetValue(IsRatingProperty); }
            set
            {
                if (this.IsRating == value) return;
                SetValue(IsRatingProperty, value);
                OnPropertyChanged(nameof(IsRating));
            }
        }

        /// <summary>
        /// Use3D, UsePie and UseSmooth all default to false. Nothing in this class ties them
        /// together, so any combination of values can be stored.
        /// </summary>
        public static readonly BindableProperty Use3DProperty = BindableProperty.Create(nameof(Use3D),
           typeof(bool), typeof(bool), false, BindingMode.TwoWay);
        public bool Use3D
        {
            get { return (bool)GetValue(Use3DProperty); }
            set
            {
                if (this.Use3D == value) return;
                SetValue(Use3DProperty, value);
                OnPropertyChanged(nameof(Use3D));
            }
        }

        public static readonly BindableProperty UsePieProperty = BindableProperty.Create(nameof(UsePie),
           typeof(bool), typeof(bool), false, BindingMode.TwoWay);
        public bool UsePie
        {
            get { return (bool)GetValue(UsePieProperty); }
            set
            {
                if (this.UsePie == value) return;
                SetValue(UsePieProperty, value);
                OnPropertyChanged(nameof(UsePie));
            }
        }

        public static readonly BindableProperty UseSmoothProperty = BindableProperty.Create(nameof(UseSmooth),
           typeof(bool), typeof(bool), false, BindingMode.TwoWay);
        public bool UseSmooth
        {
            get { return (bool)GetValue(UseSmoothProperty); }
            set
            {
                if (this.UseSmooth == value) return;
                SetValue(UseSmoothProperty, value);
                OnPropertyChanged(nameof(UseSmooth));
            }
        }

        /// <summary>
        /// Nullable period selector with a default of null. Equals on two nulls returns true, so
        /// assigning null when no period is set changes nothing.
        /// </summary>
        public static readonly BindableProperty PeriodTypeProperty = BindableProperty.Create(nameof(PeriodType),
            typeof(PeriodType?), typeof(PeriodType?), default(PeriodType?), BindingMode.TwoWay);
        public PeriodType? PeriodType
        {
            get => (PeriodType?)GetValue(PeriodTypeProperty);
            set
            {
                if (Equals(PeriodType, value)) return;
                SetValue(PeriodTypeProperty, value);
                OnPropertyChanged(nameof(PeriodType));
            }
        }
        
        /// <summary>
        /// Nullable DateRange with a default of null. The equality check depends on how DateRange
        /// implements Equals.
        /// </summary>
        public static readonly BindableProperty CustomPeriodProperty = BindableProperty.Create(nameof(CustomPeriod),
            typeof(DateRange?), typeof(DateRange?), default(DateRange?), BindingMode.TwoWay);
        public DateRange? CustomPeriod
        {
            get => (DateRange?)GetValue(CustomPeriodProperty);
            set
            {
                if (Equals(CustomPeriod, value)) return;
                SetValue(CustomPeriodProperty, value);
                OnPropertyChanged(nameof(CustomPeriod));
            }
        }
    }
}
