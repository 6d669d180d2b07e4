/*
 * Backs the rating chart: it keeps the current and previous period rating items and turns each
 * into chart points through ChangeChartData. Unless the ShowAll display setting is on, only the
 * first positions are charted: 20 on tablets and desktops, 10 on phones. Changing the period
 * re-sorts the lists already loaded, by value in the direction the display settings choose, and
 * rebuilds the chart points without fetching data. Settings must be assigned before
 * ChangeChartData runs, because each chart point reads its type from Settings.Param.
 */
using System.Collections.Generic;
using System.Linq;
using soldaRo.Models;
using soldaRo.Services;

namespace soldaRo.ViewModels
{
    public class RatingChartViewModel : BaseRatingViewModel
    {
        private IList<RatingDetailItemModel> _currentValues;
        private IList<RatingDetailItemModel> _previewValues;
        private IList<ChartDataModel> _chartCurrentValues;
        private IList<ChartDataModel> _chartPreviewValues;
        private RatingSettingsModel _settings;
        private bool _displayPieLabel;
        /// <summary>
        /// Текущее значение рейтинга
        /// </summary>
        public IList<RatingDetailItemModel> CurrentValues
        {
            get => _currentValues;
            set
            {
                if (Equals(CurrentValues, value)) { return; }
                _currentValues = value;
                FirePropertyChanged();
            }
        }
        /// <summary>
        /// Предыдущее значение рейтинга
        /// </summary>
        public IList<RatingDetailItemModel> PreviewValues
        {
            get => _previewValues;
            set
            {
                if (Equals(PreviewValues, value)) { return; }
                _previewValues = value;
                FirePropertyChanged();
            }
        }
        /// <summary>
        /// Текущее значение рейтинга для диаграмм
        /// </summary>
        public IList<ChartDataModel> ChartCurrentValues
        {
            get => _chartCurrentValues;
            set
            {
                if (Equals(ChartCurrentValues, value)) { return; }
                _chartCurrentValues = value;
                FirePropertyChanged();
            }
        }
        /// <summary>
        /// Предыдущее значение рейтинга для диаграмм
        /// </summary>
        public IList<ChartDataModel> ChartPreviewValues
        {
            get => _chartPreviewValues;
            set
            {
                if (Equals(ChartPreviewValues, value)) { return; }
                _chartPreviewValues = value;
                FirePropertyChanged();
            }
        }
        /// <summary>
        /// Настройки
        /// </summary>
        public RatingSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value)) { return; }
                _settings = value;
                FirePropertyChanged();
            }
        }
        public bool DisplayPieLabel
        {
            get => _displayPieLabel;
            set
            {
                if (_displayPieLabel == value) { return; }
                _displayPieLabel = value;
                FirePropertyChanged();
            }
        }
        /// <summary>
        /// Empty when ShowAll is on, because GetCountPositions then returns -1; otherwise it is the
        /// localized caption followed by 10 or 20.
        /// </summary>
        public string CountPositions => GetCountPositions() > -1 ? $"{LocalizationService.Instance.GetLocalization("numPosForRating")} {GetCountPositions()}" : "";
        public RatingChartViewModel(
            IList<RatingDetailItemModel> currentValues,
            IList<RatingDetailItemModel> previewValues,
            RatingSettingsModel settings,
            DateRange dateRange)
        {
            CurrentValues = currentValues;
            PreviewValues = previewValues;
            Settings = settings;
            // The pie flag is copied once here; later changes to the display settings do not
            // update it in this view model.
            DisplayPieLabel = RatingDisplaySettings.IsPie;
            CurrentPeriod = dateRange;
            ChangeChartData();
        }
        public void ChangeChartData()
        {
            int countPositions = GetCountPositions();
            // The -1 from GetCountPositions never reaches Take, because ShowAll selects the branch
            // without it; e.g. on a phone with 15 items only the first 10 become chart points.
            ChartCurrentValues = RatingDisplaySettings.ShowAll ? 
                CurrentValues.Select(CreateChartDataItem).ToArray() : 
                CurrentValues.Take(countPositions).Select(CreateChartDataItem).ToArray();

            ChartPreviewValues = RatingDisplaySettings.ShowAll ?
                PreviewValues.Select(CreateChartDataItem).ToArray() :
                PreviewValues.Take(countPositions).Select(CreateChartDataItem).ToArray();
            FirePropertyChanged("ChartPreviewValues");
            FirePropertyChanged("ChartCurrentValues");
        }
        /// <summary>
        /// Called through Select's indexed overload, so index is the zero-based position. E.g.
        /// index 0, name "A", display value "5" and percent 12.5 give the label "№ 1 A :
        /// 5(12.50%)", and the percent part is dropped when Percent is null. A null Value charts as
        /// 0, and an item with an empty or null name is marked Fake.
        /// </summary>
        public ChartDataModel CreateChartDataItem(RatingDetailItemModel item, int index)
        {
            return new ChartDataModel
            {
                Label = $"№ {index + 1} {item.Name} : {item.DisplayValue}{(item.Percent != null ? "(" + string.Format("{0:N2}", item.Percent) + "%)" : "")}",
                Value = item.Value.GetValueOrDefault(),
                Fake = string.IsNullOrEmpty(item.Name),
                Type = Settings.Param.Type
            };
        }
        protected override void OnChangePeriod()
        {
            //Сортируем, если нужно
            if (RatingDisplaySettings.SortByDesc)
            {
                // Ordering on a nullable Value puts items without a value last when descending and
                // first when ascending.
                CurrentValues = CurrentValues.OrderByDescending(x => x.Value).ToArray();
                PreviewValues = PreviewValues.OrderByDescending(x => x.Value).ToArray();
            }
            else
            {
                CurrentValues = CurrentValues.OrderBy(x => x.Value).ToArray();
                PreviewValues = PreviewValues.OrderBy(x => x.Value).ToArray();
            }
            ChangeChartData();
        }
        protected override DisplayRatingType GetDisplayType() => DisplayRatingType.Chart;
        /// <summary>
        /// Returns -1 as the no-limit marker when ShowAll is on.
        /// </summary>
        private int GetCountPositions()
        {
            if (RatingDisplaySettings.ShowAll)
            {
                return -1;
            }
            return Xamarin.Forms.Device.Idiom != Xamarin.Forms.TargetIdiom.Phone ? 20 : 10;
        }
    }
}
