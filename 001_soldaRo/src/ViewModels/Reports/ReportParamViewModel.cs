/*
 * Holds one row of a report's group or aggregation list: the wrapped field plus callbacks that the
 * owning list supplies through a context object. Its commands don't change the list themselves.
 * They forward the field's Id, and for moves a direction, to those callbacks, so the owner decides
 * what edit, move and delete do. DisplayMove is a per-row flag that StopMoveCommand clears.
 */
using System;
using System.Collections.Generic;
using soldaRo.Models;
using soldaRo.Models.Report;
using Xamarin.Forms;

namespace soldaRo.ViewModels.Reports
{
    public class ReportParamViewModel : BaseViewModel
    {
        private ReportFieldWrapper _field;

        public ReportFieldWrapper Field
        {
            get => _field;
            set
            {
                // The setter also raises change for both commands. Each command reads Field when
                // it runs, and each read of a command property builds a new Command.
                if (Equals(_field, value)) return;
                _field = value;
                FirePropertyChanged(nameof(OpenEditCommand));
                FirePropertyChanged(nameof(MoveCommand));
                FirePropertyChanged(nameof(Field));
            }
        }

        private ReportSettingsModel _settings;

        public ReportSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value)) return;
                _settings = value;
                FirePropertyChanged(nameof(Settings));
            }
        }

        public ReportParamViewModel(ReportParamViewModelContext context)
        {
            Field = context.Field;
            Delete = context.Delete;
            Move = context.Move;
            Edit = context.Edit;
            Settings = Settings;
        }

        /// <summary>
        /// Passes the row's field Id to Edit; if no Edit callback was set, the command does
        /// nothing.
        /// </summary>
        public Command OpenEditCommand => new Command(() =>
        {
            Edit?.Invoke(Field.Id);
        });

        public Command<string> MoveCommand => new Command<string>((p) =>
        {
            // The command parameter is a numeric string that is parsed and cast to DirectionType.
            // A parameter whose integer matches DirectionType.Up moves the row up, and a
            // non-numeric string makes int.Parse throw.
            Move?.Invoke(Field.Id, (DirectionType) int.Parse(p));
        });

        public Command StopMoveCommand => new Command(() =>
        {
            DisplayMove = false;
        });

        private Action<Guid> _edit;

        public Action<Guid> Edit
        {
            get => _edit;
            set
            {
                // Both this and MoveCommand are announced when the callback changes, because the
                // commands call whatever delegate is stored at execution time.
                if (Equals(Edit, value)) return;
                _edit = value;
                FirePropertyChanged(nameof(OpenEditCommand));
                FirePropertyChanged(nameof(Edit));
            }
        }

        private Action<Guid> _delete;

        public Action<Guid> Delete
        {
            get => _delete;
            set
            {
                if (Equals(Delete, value)) return;
                _delete = value;
                FirePropertyChanged(nameof(Delete));
            }
        }

        private Action<Guid, DirectionType> _move;

        public Action<Guid, DirectionType> Move
        {
            get => _move;
            set
            {
                if (Equals(Move, value)) return;
                _move = value;
                FirePropertyChanged(nameof(MoveCommand));
                FirePropertyChanged(nameof(Move));
            }
        }

        private bool _displayMove;

        /// <summary>
        /// In this class only StopMoveCommand assigns it, always to false; setting it to true is
        /// left to code outside this class.
        /// </summary>
        public bool DisplayMove
        {
            get => _displayMove;
            set
            {
                if (_displayMove == value) return;
                _displayMove = value;
                FirePropertyChanged(nameof(DisplayMove));
                FirePropertyChanged(nameof(DisplayMove));
            }
        }

        /// <summary>
        /// A new dictionary is built on each read, mapping the key icon_color to the colour #fff.
        /// </summary>
        public Dictionary<string, string> ReplaceImageMap => new Dictionary<string, string>
        {
            {"icon_color", "#fff"},
        };
    }
}
