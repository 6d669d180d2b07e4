/*
 * View model for one saved report in a list. It holds that report's settings and the active date
 * range, and forwards delete, edit, copy and move requests, keyed by the report's Id, to callbacks
 * the owner supplies through the context. The command getters build a new Command on every read.
 * For that reason, setting Settings, Move or DateRange raises change notifications for the command
 * properties as well, so bindings fetch fresh commands. DateRange is not part of the context and
 * must be assigned separately before the detail view can open with a range.
 */
using soldaRo.Models;
using soldaRo.Models.Report;
using soldaRo.Services;
using soldaRo.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace soldaRo.ViewModels.Reports
{
    public class ReportItemViewModel : BaseViewModel
    {
        private ReportSettingsModel _settings;
        private Action<Guid> _delete;
        private Action<Guid> _edit;
        private Action<Guid> _copy;
        private Action<Guid, DirectionType> _move;
        private bool _displayMove;
        private DateRange _dateRange;

        public ReportSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value)) return;
                _settings = value;
                // Also notifies the commands that read Settings, so bound controls re-read them.
                FirePropertyChanged(nameof(OpenDetailViewCommand));
                FirePropertyChanged(nameof(MoveCommand));
                FirePropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Opens the detail view with the current Settings and DateRange, without a modal
        /// presentation.
        /// </summary>
        public Command OpenDetailViewCommand => new Command(() =>
        {
            var view = new ReportDetailView(Settings, DateRange);
            NavigationService.Instance.NavigationTo(view, false);
        });

        /// <summary>
        /// The parameter is a numeric string cast to DirectionType, for example "1" becomes
        /// (DirectionType)1. A non-numeric string makes int.Parse throw. If no Move callback is
        /// set, the command does nothing.
        /// </summary>
        public Command<string> MoveCommand => new Command<string>(p => Move?.Invoke(Settings.Id, (DirectionType) int.Parse(p)));

        /// <summary>
        /// Hides the move controls by clearing DisplayMove.
        /// </summary>
        public Command StopMoveCommand => new Command(() => DisplayMove = false);

        /// <summary>
        /// Copies the owner's callbacks and settings from the context. DateRange keeps its default
        /// until set.
        /// </summary>
        public ReportItemViewModel(ReportItemViewModelContext context)
        {
            Delete = context.Delete;
            Edit = context.Edit;
            Copy = context.Copy;
            Move = context.Move;
            Settings = context.Settings;
        }

        public Action<Guid> Delete
        {
            get => _delete;
            set
            {
                if (Equals(_delete, value)) return;
                _delete = value;
                FirePropertyChanged(nameof(Delete));
            }
        }

        public Action<Guid> Edit
        {
            get => _edit;
            set
            {
                if (Equals(_edit, value)) return;
                _edit = value;
                FirePropertyChanged(nameof(Edit));
            }
        }

        public Action<Guid> Copy
        {
            get => _copy;
            set
            {
                if (Equals(_copy, value)) return;
                _copy = value;
                FirePropertyChanged(nameof(Copy));
            }
        }

        public Action<Guid, DirectionType> Move
        {
            get => _move;
            set
            {
                if (Equals(_move, value)) return;
                _move = value;
                FirePropertyChanged(nameof(MoveCommand));
                FirePropertyChanged(nameof(Move));
            }
        }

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

        public DateRange DateRange
        {
            set
            {
                if (!EqualityComparer<DateRange>.Default.Equals(_dateRange, value))
                {
                    _dateRange = value;
                    FirePropertyChanged(nameof(OpenDetailViewCommand));
                    FirePropertyChanged(nameof(DateRange));
                }
            }
            get => _dateRange;
        }

        /// <summary>
        /// Returns a new map on every read that recolours an SVG's icon_color placeholder to white.
        /// </summary>
        public Dictionary<string, string> ReplaceImageMap => new Dictionary<string, string>
        {
            {"icon_color", "#fff"}
        };
    }
}
