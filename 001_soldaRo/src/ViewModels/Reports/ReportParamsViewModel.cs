/*
 * Edits one of a report's two ordered field lists, groups or aggregations (Summary), chosen once
 * by the isGroup flag. The settings model's list (CurrentList) and the observable row collection
 * (Fields) are kept in parallel. Each row wraps the same ReportFieldWrapper object as the list,
 * and add, delete and move update both. Rows call back into Edit, Delete and Move through
 * delegates handed to each row when it is created. Adding and editing open a modal select view
 * offering the report type's columns, filtered for the list kind and stripped of fields already in
 * use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Models.Report;
using soldaRo.Services;
using soldaRo.Views;
using Xamarin.Forms;

namespace soldaRo.ViewModels.Reports
{
    public class ReportParamsViewModel : BaseViewModel
    {
        private readonly bool _isGroup;
        /// <summary>
        /// These two field Ids count as grouping fields even when flagged as aggregations, and are
        /// never offered as aggregations.
        /// </summary>
        private static string[] _exceptionGroupFieldIds = new[]
        {
            "OrderNum", "FiscalChequeNumber"
        };

        public ReportParamsViewModel(ReportSettingsModel settings, bool isGroup)
        {
            _isGroup = isGroup;
            Settings = settings;
            Title = LocalizationService.Instance.GetLocalization(isGroup ? "olapGroupListTitle" : "olapAgrListTitle");
            // Rows are built in Order sequence and then renumbered 1..n, so stored orders such as
            // 2, 5, 5 become 1, 2, 3.
            Fields = new ObservableCollection<ReportParamViewModel>((isGroup ? settings.Groups : settings.Summary).OrderBy(x => x.Order)
                .Select(CreateItemViewModel));
            for (var i = 0; i < Fields.Count; i++)
            {
                Fields[i].Field.Order = i + 1;
            }
        }

        #region public

        private ReportSettingsModel _settings;

        private ReportSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value)) return;
                _settings = value;
                FirePropertyChanged(nameof(CurrentList));
                FirePropertyChanged(nameof(Settings));
            }
        }

        private IList<ReportFieldWrapper> CurrentList
        {
            // Reads and writes go straight to the settings model, so assigning here replaces
            // Settings.Groups or Settings.Summary.
            get => _isGroup ? Settings.Groups : Settings.Summary;
            set
            {
                if (Equals(CurrentList, value)) return;
                if (_isGroup) Settings.Groups = value;
                else Settings.Summary = value;
                FirePropertyChanged(nameof(CurrentList));
            }
        }

        private ObservableCollection<ReportParamViewModel> _fields;

        public ObservableCollection<ReportParamViewModel> Fields
        {
            get => _fields;
            set
            {
                if (Equals(Fields, value)) return;
                _fields = value;
                FirePropertyChanged(nameof(Fields));
            }
        }

        public Command AddCommand =>
            new Command(async () =>
            {
                // Nothing is preselected, and every field already in the list is excluded from the
                // choices.
                var view = GetSelectParamView(new OlapFieldModel[] {},
                    Fields.Select(x => x.Field.Field).ToArray());
                view.BackNotification = () =>
                {
                    var selected = view.GetViewModel<OlapFieldModel>().SelectedItems.FirstOrDefault();
                    // If nothing was selected, or the field is already present by Id, both
                    // collections stay untouched.
                    if (selected == null || CurrentList.Any(x => x.Field.Id == selected.Id)) return;
                    var wrapper = new ReportFieldWrapper
                    {
                        Id = Guid.NewGuid(),
                        Field = selected,
                        Order = Fields.Count > 0 ? Fields.Max(x => x.Field.Order) + 1 : 1
                    };
                    // The field is added to both the model list and the row collection so the two
                    // stay in step.
                    CurrentList.Add(wrapper);
                    Fields.Add(CreateItemViewModel(wrapper));
                };
                await NavigationService.Instance.NavigateModalAsync(view);
            });

        #endregion

        #region private

        private ReportParamViewModel CreateItemViewModel(ReportFieldWrapper wrapper)
        {
            return new ReportParamViewModel(new ReportParamViewModelContext
            {
                Field = wrapper,
                Delete = Delete,
                Move = Move,
                Edit = Edit
            });
        }

        private async void Edit(Guid id)
        {
            var editVm = Fields.FirstOrDefault(x => x.Field.Id == id);
            // The row's current field is preselected and kept available, while every other row's
            // field is excluded, so an edit can't duplicate another row.
            var view = GetSelectParamView(new [] {editVm.Field.Field}, Fields.Where(x => x.Field.Id != id).Select(x => x.Field.Field).ToArray());
            view.BackNotification = () =>
            {
                var selected = view.GetViewModel<OlapFieldModel>().SelectedItems.FirstOrDefault();
                if (selected == null) return;
                // Only the wrapped field is swapped; the wrapper's Id and Order are kept, and the
                // row raises change for Field so its bindings refresh.
                editVm.Field.Field = selected;
                editVm.FirePropertyChanged(nameof(editVm.Field));
            };
            await NavigationService.Instance.NavigateModalAsync(view);
        }

        private void Delete(Guid id)
        {
            CurrentList.Remove(CurrentList.FirstOrDefault(x => x.Id == id));
            Fields.Remove(Fields.FirstOrDefault(x => x.Field.Id == id));
            // The remaining model entries are renumbered 1..n in Order sequence, so deleting order
            // 2 of 1, 2, 3 leaves 1, 2. The rows share these wrapper objects, so they see the new
            // orders too.
            var newOrder = 1;
            foreach (var item in CurrentList.OrderBy(x => x.Order).ToList())
            {
                item.Order = newOrder++;
            }
        }

        private void Move(Guid id, DirectionType type)
        {
            // A single row has nowhere to move.
            if (Fields.Count == 1) return;
            var target = Fields.First(x => x.Field.Id == id);
            var field = CurrentList.First(x => x.Id == id);
            var order = field.Order;
            switch (type)
            {
                case DirectionType.Up:
                    order--;
                    break;
                case DirectionType.Dowm:
                    order++;
                    break;
            }
            // The new order is clamped to 1..Count, so moving the first row up or the last row
            // down leaves its order unchanged.
            if (order < 1) order = 1;
            if (order > CurrentList.Count) order = CurrentList.Count;
            // The neighbour at the adjacent list position takes the vacated order. For example,
            // with A1, B2, C3, moving A down gives it order 2, B drops to 1 and A becomes 2. This
            // relies on list position matching Order, which the resort below restores.
            if (field.Order < order)
            {
                var index = CurrentList.IndexOf(field);
                if (index < CurrentList.Count - 1)
                {
                    CurrentList[index + 1].Order--;
                }
                field.Order = order;
            }
            else if (field.Order > order)
            {
                var index = CurrentList.IndexOf(field);
                if (index > 0)
                {
                    CurrentList[index - 1].Order++;
                }
                field.Order = order;
            }

            // The model list is replaced with a new sorted List, and the row is reinserted at
            // index order - 1, so order 2 lands at index 1.
            CurrentList = CurrentList.OrderBy(x => x.Order).ToList();
            Fields.Remove(target);
            Fields.Insert(order - 1, target);
        }

        private SelectView GetSelectParamView(OlapFieldModel[] selected, OlapFieldModel[] excluded)
        {
            var view = new SelectView(false, true, LocalizationService.Instance.GetLocalization("olapReportSelectFieldTitle"), true);
            IList<OlapFieldModel> items;
            // SALES and DELIVERIES have their own column sets, and any other report type uses the
            // transaction columns. A null result is treated as no columns.
            switch (Settings.ReportType)
            {
                case OlapReportType.SALES:
                    items = ReportService.GetSaleColumns();
                    break;
                case OlapReportType.DELIVERIES:
                    items = ReportService.GetDeliveryColumns();
                    break;
                default:
                    items = ReportService.GetTransactionsColumns();
                    break;
            }
            if (items == null) items = new OlapFieldModel[0];
            // Group lists take grouping fields that are not aggregations, plus the two exception
            // Ids. Aggregation lists take aggregation fields other than those Ids.
            items = (_isGroup
                    ? items.Where(x => (x.IsGrouping && !x.IsAggregation) || _exceptionGroupFieldIds.Contains(x.Id))
                    : items.Where(x => x.IsAggregation && !_exceptionGroupFieldIds.Contains(x.Id)))
                .ToArray();
            // The preselection is rebuilt from the filtered items by Id, so a selected field not
            // offered for this list kind is dropped.
            selected = items
                .Where(x => selected.Any(a => a.Id == x.Id)).ToArray();
            if (excluded != null)
            {
                // Exclusion also matches by Id; a null array excludes nothing.
                items = items.Where(x => !excluded.Any(a => a.Id == x.Id)).ToArray();
            }
            view.SetData(items, selected);
            return view;
        }

        #endregion
    }
}
