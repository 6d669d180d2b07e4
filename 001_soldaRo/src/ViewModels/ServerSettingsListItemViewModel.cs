/*
 * Wraps one stored server settings model as a row in a selectable list. Id and Name are copied
 * from the model once in the constructor, and Settings keeps the model itself for the owner of the
 * list. Setting IsSelect to true calls the onSelect callback supplied by that owner.
 */
using System;
using soldaRo.Models;
using Newtonsoft.Json;

namespace soldaRo.ViewModels
{
    public class ServerSettingsListItemViewModel : LightBaseViewModel
    {
        private readonly Action<ServerSettingsListItemViewModel> _onSelect;

        private Guid _id;
        private string _name;
        private bool _isSelect;

        public ServerSettingsModel Settings { get; }

        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                FirePropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Name edits stay in this row and are not written back to Settings.
                _name = value;
                FirePropertyChanged();
                FirePropertyChanged("Name");
            }
        }

        public bool IsSelect
        {
            get => _isSelect;
            set
            {
                if (_isSelect == value)
                {
                    return;
                }

                _isSelect = value;
                FirePropertyChanged();
                // The callback runs only on a change to true, after the field is updated, so the
                // handler already sees this row as selected. Clearing a row never calls it.
                if (value)
                {
                    _onSelect?.Invoke(this);
                }

                FirePropertyChanged(nameof(IsSelect));
            }
        }

        public ServerSettingsListItemViewModel(ServerSettingsModel model, bool isSelect, Action<ServerSettingsListItemViewModel> onSelect)
        {
            Settings = model;
            Id = model.Id;
            Name = model.Name;
            _onSelect = onSelect;
            // Writing the field directly sets the initial state without calling onSelect or
            // raising notifications.
            _isSelect = isSelect;
        }
    }
}
