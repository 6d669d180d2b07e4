/*
 * Edits the rating display settings on a modal page. The model comes from SettingsService,
 * ToggleCommand flips one of its flags in place, and ApplyCommand saves it and then runs
 * BackModalCommand. IsEnableYesterday is worked out once, in the constructor, from the global
 * indicator period.
 */
using soldaRo.Models;
using soldaRo.Services;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class RatingDisplaySettingsViewModel : BaseViewModel
    {
        private RatingDisplaySettingsModel _settings;
        private bool _isEnableYesterday;
        private bool _isEnablePie;
        private bool _isEnable3D;
        private bool _isEnableAll;
        private bool _isApply;

        private Command<string> _toggleCommand;
        public RatingDisplaySettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value))
                {
                    return;
                }
                _settings = value;
                // Bindings re-read both commands when a new settings model is assigned.
                FirePropertyChanged("ApplyCommand");
                FirePropertyChanged("ToggleCommand");
                FirePropertyChanged();
            }
        }
        public bool IsEnableYesterday
        {
            get => _isEnableYesterday;
            set
            {
                if (_isEnableYesterday == value)
                {
                    return;
                }
                _isEnableYesterday = value;
                FirePropertyChanged();
            }
        }
        public bool IsEnablePie
        {
            get => _isEnablePie;
            set
            {
                if (_isEnablePie == value)
                {
                    return;
                }
                _isEnablePie = value;
                FirePropertyChanged();
            }
        }
        public bool IsEnable3D
        {
            get => _isEnable3D;
            set
            {
                if (_isEnable3D == value)
                {
                    return;
                }
                _isEnable3D = value;
                FirePropertyChanged();
            }
        }
        public bool IsEnableAll
        {
            get => _isEnableAll;
            set
            {
                if (_isEnableAll == value)
                {
                    return;
                }
                _isEnableAll = value;
                FirePropertyChanged();
            }
        }
        public bool IsApply
        {
            get => _isApply;
            set
            {
                if (_isApply == value)
                {
                    return;
                }
                _isApply = value;
                FirePropertyChanged();
            }
        }
        public Command ApplyCommand => new Command(() =>
        {
            Save();
            BackModalCommand.Execute(null);
        });
        /// <summary>
        /// Created once and cached in _toggleCommand, unlike ApplyCommand, which is built anew on
        /// each read.
        /// </summary>
        public Command<string> ToggleCommand => _toggleCommand ??
            (_toggleCommand = new Command<string>((string p) =>
            {
                // The parameter is a number given as a string: 1 pie, 2 yesterday hour, 3 3D, 4
                // show all, 5 descending sort. Other numbers change nothing, and a string that is
                // not an integer makes int.Parse throw.
                switch (int.Parse(p))
                {
                    case 2:
                        Settings.YesterdayHour = !Settings.YesterdayHour;
                        break;
                    case 1:
                        Settings.IsPie = !Settings.IsPie;
                        break;
                    case 3:
                        Settings.Use3D = !Settings.Use3D;
                        break;
                    case 4:
                        Settings.ShowAll = !Settings.ShowAll;
                        break;
                    case 5:
                        Settings.SortByDesc = !Settings.SortByDesc;
                        break;
                    default:
                        break;
                }
                // The flags change inside the same model object, so the Settings setter would not
                // fire; Settings is announced by hand so bindings refresh.
                FirePropertyChanged("Settings");
            }));
        public RatingDisplaySettingsViewModel()
        {
            // True when the global period is not a PeriodType value (for example null) or is Today
            // or Yesterday; any other period disables the yesterday option.
            IsEnableYesterday = !(IndicatorService.GetIndicatorGlobalSettings().Period is PeriodType period) || period == PeriodType.Today || period == PeriodType.Yesterday;
            Settings = SettingsService.Instance.GetRatingDisplaySettings();
        }
        /// <summary>
        /// Сохраняем в настройки
        /// </summary>
        public void Save()
        {
            // IsApply is raised before saving, to mark that the settings were applied.
            IsApply = true;
            SettingsService.Instance.SaveRatingDisplaySettings(Settings);
        }
    }
}
