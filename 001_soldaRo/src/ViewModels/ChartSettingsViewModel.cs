/*
 * Backs a modal chart settings page. The constructor loads the stored ChartSettingsModel from
 * SettingsService.Instance and decides whether the arrange option is enabled. ToggleCommand flips
 * one boolean of that model in place, chosen by a numeric string id. ApplyCommand saves the model,
 * marks IsApply and closes the page through BackModalCommand.
 */
using soldaRo.Models;
using soldaRo.Services;
using System;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class ChartSettingsViewModel : BaseViewModel
    {
        private ChartSettingsModel _settings;
        private bool _isEnableArrange;
        /// <summary>
        /// Set to true in Save; nothing in this class sets it back to false.
        /// </summary>
        private bool _isApply;

        public ChartSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (object.Equals(_settings, value))
                {
                    return;
                }
                _settings = value;
                SendPropertyChanged(nameof(ApplyCommand));
                SendPropertyChanged(nameof(ToggleCommand));
                SendPropertyChanged(nameof(Settings));
            }
        }
        public bool IsEnableArrange
        {
            get
            {
                return _isEnableArrange;
            }
            set
            {
                if (_isEnableArrange == value)
                {
                    return;
                }
                _isEnableArrange = value;
                SendPropertyChanged(nameof(IsEnableArrange));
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
                SendPropertyChanged(nameof(IsApply));
            }
        }

        public Command ApplyCommand => new Command(() =>
        {
            // Save runs before BackModalCommand, so the settings are stored before the modal is
            // closed.
            Save();
            BackModalCommand.Execute(null);
        }
        );
        private Command<string> _toggleCommand;
        /// <summary>
        /// This command is created on first read and cached in _toggleCommand, unlike ApplyCommand,
        /// which is rebuilt on each read.
        /// </summary>
        public Command<string> ToggleCommand =>
            _toggleCommand ?? (_toggleCommand = new Command<string>(
                (p) =>
                {
                    // int.Parse throws if the parameter is not an integer. An integer outside 1 to
                    // 4 toggles nothing but still raises the Settings notification. Example: the
                    // parameter "3" flips Use3D.
                    var id = int.Parse(p);
                    switch (id)
                    {
                        case 1:
                            Settings.Arange = !Settings.Arange;
                            break;
                        case 2:
                            Settings.ColumnType = !Settings.ColumnType;
                            break;
                        case 3:
                            Settings.Use3D = !Settings.Use3D;
                            break;
                        case 4:
                            Settings.UseAntialias = !Settings.UseAntialias;
                            break;
                    }
                    // The toggled value lives inside the same Settings instance, so the setter's
                    // equality check would skip the notification. Raising it here makes bindings
                    // re-read the model.
                    FirePropertyChanged(nameof(Settings));
                }
                ));

        public ChartSettingsViewModel(bool isDisableArrange)
        {
            Settings = SettingsService.Instance.GetChartSettings();
            // The parameter is inverted: passing true disables arrangement.
            IsEnableArrange = !isDisableArrange;
        }

        public void Save()
        {
            IsApply = true;
            SettingsService.Instance.SaveChartSettings(Settings);
        }
    }
}
