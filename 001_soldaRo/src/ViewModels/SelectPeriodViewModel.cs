/*
 * Builds the list of selectable report periods and records the one the user picks. The constructor
 * turns the localized descriptions from GetPeriodDescriptions into (period, text) tuples, and a
 * view binds to Periods. PeriodSelected stores the choice in SelectedPeriodType and then runs the
 * inherited BackModalCommand, so the selection is already set when that command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using System.ComponentModel;
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;
using System.Reflection;

namespace soldaRo.ViewModels
{
    public class SelectPeriodViewModel : BaseViewModel
    {
        private ICollection<Tuple<PeriodType, string>> _periods;
        public ICollection<Tuple<PeriodType, string>> Periods 
        {
            get => _periods;
            private set
            {
                if (Equals(Periods, value))
                {
                    return;
                }

                _periods = value;
                FirePropertyChanged(nameof(Periods));
            }
        }

        public SelectPeriodViewModel()
        {
            // ToArray builds the tuples once, so this list keeps the texts that were localized
            // when the view model was created.
            Periods = GetPeriodDescriptions().Select(x => new Tuple<PeriodType, string>(x.Key, x.Value)).ToArray();
        }

        private Tuple<PeriodType, string> _selectedPeriodType;
        public Tuple<PeriodType, string> SelectedPeriodType 
        {
            get => _selectedPeriodType;
            set
            {
                // Tuple overrides Equals to compare its items, so assigning an equal tuple raises
                // no change notification.
                if (Equals(SelectedPeriodType, value))
                {
                    return;
                }

                _selectedPeriodType = value;
                FirePropertyChanged(nameof(SelectedPeriodType));
            }
        }

        public void PeriodSelected(Tuple<PeriodType, string> period)
        {
            SelectedPeriodType = period;
            BackModalCommand.Execute(null);
        }

        public static Dictionary<PeriodType, string> GetPeriodDescriptions()
        {
            var type = typeof(PeriodType);
            var values = Enum.GetValues(type);
            var result = new Dictionary<PeriodType, string>(values.Length);
            foreach (PeriodType value in values)
            {
                // The attribute is looked up by the member's name. Only enum members that carry a
                // DescriptionAttribute get an entry, and the description text is passed as a
                // localization key rather than shown directly.
                var attribute = type.GetMember(value.ToString())[0]
                    .GetCustomAttributes(typeof(DescriptionAttribute), false)
                    .FirstOrDefault() as DescriptionAttribute;
                if (attribute != null)
                {
                    result.Add(value, LocalizationService.Instance.GetLocalization(attribute.Description));
                }
            }

            return result;
        }
    }
}
