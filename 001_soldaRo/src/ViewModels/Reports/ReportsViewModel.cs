/*
 * Manages the report list by keeping a settings list and a collection of row view models in the
 * same order. Each settings model carries a 1-based Order equal to its list index plus one, and
 * Copy, Delete and Move shift Order values along with the list edits. Rows call back into Copy,
 * Delete, Edit and Move through their context. Add and Edit open a settings view, apply its result
 * when it reports going back, and persist through ReportService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using soldaRo.Models;
using soldaRo.Models.Report;
using soldaRo.Services;
using soldaRo.Views;
using Xamarin.Forms;

namespace soldaRo.ViewModels.Reports
{
    public class ReportsViewModel : HasPeriodViewModel
    {
        #region property

        /// <summary>
        /// Raising a change for AddCommand makes bindings fetch a fresh Command, because the getter
        /// builds a new one bound to the current list.
        /// </summary>
        IList<ReportSettingsModel> _reportsSettings {
			get => _reportsSettingsField;
			set
			{
				if (Equals(_reportsSettings, value))
					return;
				_reportsSettingsField = value;
				FirePropertyChanged(nameof(AddCommand));
				FirePropertyChanged(nameof(_reportsSettings));
			}
		}
		IList<ReportSettingsModel> _reportsSettingsField;

		public ObservableCollection<ReportItemViewModel> Reports 
        {
            get => _reports;
			set
			{
				if (Equals(Reports, value))
					return;
				_reports = value;
				FirePropertyChanged(nameof(Reports));
			}
		} 

		ObservableCollection<ReportItemViewModel> _reports;
		/// <summary>
		/// A new report gets Order Count + 1, so it lands at the end. It is only added and saved
		/// once the settings view calls BackNotification.
		/// </summary>
		public Command AddCommand => new Command(() => {
					var view = new ReportSettingsView(new ReportSettingsModel {
						Id = Guid.NewGuid(),
						Order = _reportsSettings.Count + 1
					}, true, CurrentPeriod);
					view.BackNotification = () => {
						// Nothing is stored when the user leaves with no groups, no summary
						// entries and an empty title.
						if ((view.ViewModel.Settings.Groups?.Count ?? 0) == 0)
						{
							if ((view.ViewModel.Settings.Summary?.Count ?? 0) == 0
							  && String.IsNullOrEmpty(view.ViewModel.Settings.Title))
							{
								return;
							}
						}

						_reportsSettings.Add(view.ViewModel.Settings);
						this.Reports.Add(CreateItemViewModel(view.ViewModel.Settings));
						soldaRo.Services.ReportService.Save(_reportsSettings);
					};
					NavigationService.Instance.NavigationTo(view, false);
				});

		#endregion

		public ReportsViewModel() : base(true)
		{
			// Order is renumbered to 1..n here because Copy, Delete and Move treat Order - 1 as
			// the list index.
			_reportsSettings = ReportService.GetSettings() ?? new List<ReportSettingsModel>();
			for (var i = 0; i < _reportsSettings.Count; i++)
			{
				_reportsSettings[i].Order = i + 1;
			}
			Reports = new ObservableCollection<ReportItemViewModel>(_reportsSettings.Select(e => CreateItemViewModel(e)));
			// With no reports and DeleteReportsManual off, demo reports are created and the list
			// is reloaded.
			if (Reports.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteReportsManual)
			{
				ReportService.CreateDemoReports();
				_reportsSettings = ReportService.GetSettings();
				Reports = new ObservableCollection<ReportItemViewModel>(_reportsSettings.Select(e => CreateItemViewModel(e)));
			}
		}

		protected override void OnChangePeriod()
		{
			foreach (var item in Reports)
			{
				item.DateRange = CurrentPeriod;
			}
		}

		ReportItemViewModel CreateItemViewModel(ReportSettingsModel model)
		{
			var context = new ReportItemViewModelContext
			{
				Settings = model,
				Copy = Copy,
				Delete = Delete,
				Edit = Edit,
				Move = Move
			};
			var vm = new ReportItemViewModel(context);
			vm.DateRange = CurrentPeriod;
			return vm;
		}

		#region methods

		void Copy(Guid id)
		{
			// Example: copying Order 2 gives a copy with Order 3, inserted at index 2. Skip(3)
			// then bumps the reports that previously held Order 3 and above.
			var settings = _reportsSettings.FirstOrDefault(x => x.Id == id)?.Copy();
			if (settings == null)
				return;

			settings.Order++;
			settings.Id = Guid.NewGuid();
			_reportsSettings.Insert(settings.Order - 1, settings);
			foreach (var setting in _reportsSettings.Skip(settings.Order))
			{
				setting.Order++;
			}
			Reports.Insert(settings.Order - 1, CreateItemViewModel(settings));
			ReportService.Save(settings);
		}

		void Edit(Guid id)
		{
			var view = new ReportSettingsView(_reportsSettings.FirstOrDefault(x => x.Id == id), false, CurrentPeriod);
			view.BackNotification = () =>
			{
				var item = Reports.FirstOrDefault(x => x.Settings.Id == view.ViewModel.Settings.Id);
				if (item != null)
				{
					item.Settings = view.ViewModel.Settings;
					item.FirePropertyChanged(nameof(item.Settings));
				}

				ReportService.Save(_reportsSettings);
			};
			NavigationService.Instance.NavigationTo(view, false);
		}

		void Delete(Guid id)
		{
			// After removal, Skip(Order - 1) starts at the report that followed the deleted one,
			// so deleting Order 2 of 4 turns Orders 3 and 4 into 2 and 3.
			var currentSettings = _reportsSettings.FirstOrDefault(x => x.Id == id);
			_reportsSettings.Remove(currentSettings);
			Reports.Remove(Reports.FirstOrDefault(x => x.Settings.Id == id));
			foreach (var setting in _reportsSettings.Skip(currentSettings.Order - 1))
			{
				setting.Order--;
			}
			ReportService.Save(_reportsSettings);
		}

		void Move(Guid id, DirectionType type)
		{
			if (_reportsSettings.Count == 1)
				return;
			var currentVm = Reports.First(x => x.Settings.Id == id);
			var currentSettings = _reportsSettings.First(x => x.Id == id);
			// newIndex is the 1-based target slot. A move past either end returns without changes.
			var newIndex = currentSettings.Order;
			switch (type)
			{
				case DirectionType.Up:
					if (--newIndex <= 0)
						return;
					break;
				case DirectionType.Dowm:
					if (++newIndex > _reportsSettings.Count)
						return;
					break;
			}

			// Example: moving Order 3 Up targets 2. The two reports swap Order values, the list is
			// re-sorted, and both view models are written to their new slots.
			var otherMoveSettings = _reportsSettings.First(x => x.Order == newIndex);

			otherMoveSettings.Order = currentSettings.Order;
			currentSettings.Order = newIndex;
			var otherViewModel = Reports.First(x => x.Settings.Id == otherMoveSettings.Id);
			_reportsSettings = _reportsSettings.OrderBy(x => x.Order).ToList();
			Reports[currentSettings.Order - 1] = currentVm;
			Reports[otherMoveSettings.Order - 1] = otherViewModel;

			ReportService.Save(_reportsSettings);
		}

		#endregion
	}
}
