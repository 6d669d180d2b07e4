/*
 * Connects the ServerSettingsView page to a ServerSettingsViewModel through small static accessor
 * methods, one group per bound value. Values held on the view model's Settings object (Name, Host,
 * Port, Login, Pwd, UseHttps, DayCount, CloseHour, RoundToCell) are reached over the two-step path
 * of view model, then Settings. Each of these has a getter, a setter and two source methods, one
 * for each object on that path. Values held on the view model itself (the commands, BgAlphaValue,
 * BgAlphaText and the two colors) use a one-step path and a single source method. Getters report
 * with a flag whether the whole path could be walked, and setters write only when it can.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using soldaRo.ViewModels;
using soldaRo.Models;

namespace soldaRo.Views
{
    public partial class ServerSettingsView : HasBackNotificationPage
    {
        #region Fields0
        /// <summary>
        /// Parses the page's XAML into this instance first, then looks up the Grid named Root and
        /// the HeaderControl named Menu. The lookups must follow the load, because those names
        /// exist in the page's name scope only once the markup has been loaded. Renaming either
        /// element in the markup means changing the matching string here as well.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::soldaRo.Views.ServerSettingsView));
            Root = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>((global::Xamarin.Forms.Element)this, "Root");
            Menu = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::soldaRo.Controls.HeaderControl>((global::Xamarin.Forms.Element)this, "Menu");
        }
        /// <summary>
        /// Reads Settings.Name and returns it with true, or returns default(string) with false when
        /// either the view model or its Settings is null. The flag separates an unreachable value
        /// from a real null: with Settings null the result is (null, false), while a Settings whose
        /// Name is null gives (null, true).
        /// </summary>
        static (string Name, bool _) GetName(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            // bindingTarget holds whichever object the walk has reached so far, starting at the
            // view model and then moving to Settings. It is typed object so that one variable can
            // hold each link in turn.
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    return (((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Name, true);
                }
            }
            return (default(string), false);
        }

        /// <summary>
        /// Writes value to Settings.Name only when both the view model and Settings are non-null.
        /// Otherwise the value is dropped without an error, so a call made while Settings is null
        /// changes nothing.
        /// </summary>
        static void SetName(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, string value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    ((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Name = (string)value;
                }
            }
        }

        /// <summary>
        /// Returns the first object on the Name path. Together with NameSourceSettings it exposes
        /// each link of the view model, then Settings chain, so both objects can be reached
        /// separately.
        /// </summary>
        static object NameSourceViewModel(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        /// <summary>
        /// Returns the second link, Settings. It reads viewModel.Settings with no null check, so it
        /// needs a non-null view model, and it returns null whenever Settings has not been set.
        /// </summary>
        static object NameSourceSettings(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel.Settings;
        }

        /// <summary>
        /// Same walk as GetName, applied to Host. It returns (Settings.Host, true) when both links
        /// exist and (null, false) otherwise.
        /// </summary>
        static (string Host, bool _) GetHost(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    return (((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Host, true);
                }
            }
            return (default(string), false);
        }

        /// <summary>
        /// Assigns Host under the same rule as SetName. With no view model or no Settings, the call
        /// returns without writing anything.
        /// </summary>
        static void SetHost(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, string value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    ((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Host = (string)value;
                }
            }
        }

        static object HostSourceViewModel(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        static object HostSourceSettings(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel.Settings;
        }

        /// <summary>
        /// Port is an int?, so an empty port and a missing path share the value null, and only the
        /// flag tells them apart. For example, a Settings with Port unset gives (null, true), while
        /// a null view model gives (null, false).
        /// </summary>
        static (int? Port, bool _) GetPort(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    return (((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Port, true);
                }
            }
            return (default(int?), false);
        }

        /// <summary>
        /// Stores value into Settings.Port as given, including null. Nothing here checks the range,
        /// so a value like 70000 or -1 passes through unchanged.
        /// </summary>
        static void SetPort(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, int? value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    ((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Port = (int?)value;
                }
            }
        }

        /// <summary>
        /// The two Port source methods follow the Name pattern: the view model first, then its
        /// Settings.
        /// </summary>
        static object PortSourceViewModel(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        /// <summary>
        /// As with the other Settings sources, a null view model makes this throw a
        /// NullReferenceException rather than return null.
        /// </summary>
        static object PortSourceSettings(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel.Settings;
        }

        /// <summary>
        /// Returns (Settings.Login, true) when the path is complete and (null, false) otherwise.
        /// </summary>
        static (string Login, bool _) GetLogin(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    return (((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Login, true);
                }
            }
            return (default(string), false);
        }

        /// <summary>
        /// Writes Login only when the view model and its Settings both exist; otherwise it is a
        /// silent no-op.
        /// </summary>
        static void SetLogin(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, string value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    ((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Login = (string)value;
                }
            }
        }

        static object LoginSourceViewModel(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        static object LoginSourceSettings(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel.Settings;
        }

        /// <summary>
        /// Hands back Pwd exactly as stored on Settings, in the same tuple form. Nothing here
        /// alters the string on its way out.
        /// </summary>
        static (string Pwd, bool _) GetPwd(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    return (((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Pwd, true);
                }
            }
            return (default(string), false);
        }

        /// <summary>
        /// Writes the incoming string straight into Settings.Pwd when the path exists. An empty
        /// string is stored as is, distinct from null.
        /// </summary>
        static void SetPwd(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, string value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    ((global::soldaRo.Models.ServerSettingsModel)bindingTarget).Pwd = (string)value;
                }
            }
        }

        static object PwdSourceViewModel(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        static object PwdSourceSettings(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel.Settings;
        }

        /// <summary>
        /// For a bool the fallback is false, so (false, false) means the path was broken. (false,
        /// true) means Settings exists and UseHttps is off.
        /// </summary>
        static (bool UseHttps, bool _) GetUseHttps(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    return (((global::soldaRo.Models.ServerSettingsModel)bindingTarget).UseHttps, true);
                }
            }
            return (default(bool), false);
        }

        /// <summary>
        /// Sets UseHttps only when the view model and Settings are both present. The (bool) cast on
        /// a value that is already bool has no effect.
        /// </summary>
        static void SetUseHttps(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, bool value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    ((global::soldaRo.Models.ServerSettingsModel)bindingTarget).UseHttps = (bool)value;
                }
            }
        }

        static object UseHttpsSourceViewModel(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        static object UseHttpsSourceSettings(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel.Settings;
        }

        /// <summary>
        /// Returns the nullable DayCount with the reach flag. As with Port, a null count and a
        /// broken path both yield null, and only the flag separates them.
        /// </summary>
        static (int? DayCount, bool _) GetDayCount(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    return (((global::soldaRo.Models.ServerSettingsModel)bindingTarget).DayCount, true);
                }
            }
            return (default(int?), false);
        }

        /// <summary>
        /// Passes the value through unchanged, so a count of zero, a negative count or null reaches
        /// Settings as given.
        /// </summary>
        static void SetDayCount(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, int? value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    ((global::soldaRo.Models.ServerSettingsModel)bindingTarget).DayCount = (int?)value;
                }
            }
        }

        static object DayCountSourceViewModel(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        static object DayCountSourceSettings(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel.Settings;
        }

        /// <summary>
        /// Same two-step read for CloseHour. The value is returned as stored, with no range
        /// handling at this layer.
        /// </summary>
        static (int? CloseHour, bool _) GetCloseHour(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    return (((global::soldaRo.Models.ServerSettingsModel)bindingTarget).CloseHour, true);
                }
            }
            return (default(int?), false);
        }

        /// <summary>
        /// Writes CloseHour only when both links exist. Any int or null is accepted as is.
        /// </summary>
        static void SetCloseHour(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, int? value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    ((global::soldaRo.Models.ServerSettingsModel)bindingTarget).CloseHour = (int?)value;
                }
            }
        }

        static object CloseHourSourceViewModel(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        static object CloseHourSourceSettings(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel.Settings;
        }

        /// <summary>
        /// As with UseHttps, false with a true flag is a real setting, while false with a false
        /// flag means no Settings was reachable.
        /// </summary>
        static (bool RoundToCell, bool _) GetRoundToCell(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    return (((global::soldaRo.Models.ServerSettingsModel)bindingTarget).RoundToCell, true);
                }
            }
            return (default(bool), false);
        }

        /// <summary>
        /// Writes RoundToCell under the same two-link rule as the other Settings setters.
        /// </summary>
        static void SetRoundToCell(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, bool value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                bindingTarget = ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).Settings;
                if (bindingTarget != null)
                {
                    ((global::soldaRo.Models.ServerSettingsModel)bindingTarget).RoundToCell = (bool)value;
                }
            }
        }

        static object RoundToCellSourceViewModel(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        static object RoundToCellSourceSettings(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel.Settings;
        }

        /// <summary>
        /// Commands live on the view model itself, so the walk is one step. It returns the command
        /// with true when a view model exists, or a null Command with false otherwise. This group
        /// has only a getter and one source method.
        /// </summary>
        static (Xamarin.Forms.Command SelectBackgroundCommand, bool _) GetSelectBackgroundCommand(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                return (((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).SelectBackgroundCommand, true);
            }
            return (default(global::Xamarin.Forms.Command), false);
        }

        /// <summary>
        /// Single source for a one-step path: the view model that owns the command.
        /// </summary>
        static object SelectBackgroundCommandSource(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        /// <summary>
        /// Same one-step read as GetSelectBackgroundCommand, for the reset command. A null view
        /// model yields (null, false).
        /// </summary>
        static (Xamarin.Forms.Command ResetColorToDefaultCommand, bool _) GetResetColorToDefaultCommand(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                return (((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).ResetColorToDefaultCommand, true);
            }
            return (default(global::Xamarin.Forms.Command), false);
        }

        static object ResetColorToDefaultCommandSource(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        /// <summary>
        /// Reads BgAlphaValue straight from the view model. With no view model the result is (0,
        /// false), so a real alpha of 0 is recognised by its true flag.
        /// </summary>
        static (int BgAlphaValue, bool _) GetBgAlphaValue(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                return (((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).BgAlphaValue, true);
            }
            return (default(int), false);
        }

        /// <summary>
        /// This is the only setter in this group of members that writes to the view model rather
        /// than to Settings. It does nothing when the view model is null, and the value is passed
        /// on without any range check.
        /// </summary>
        static void SetBgAlphaValue(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel, int value)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                ((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).BgAlphaValue = (int)value;
            }
        }

        static object BgAlphaValueSource(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        /// <summary>
        /// BgAlphaText has a getter and a source but no setter here, so this value only flows from
        /// the view model to the page.
        /// </summary>
        static (string BgAlphaText, bool _) GetBgAlphaText(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                return (((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).BgAlphaText, true);
            }
            return (default(string), false);
        }

        static object BgAlphaTextSource(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        /// <summary>
        /// Color is a struct, so the fallback is default(Color) rather than null. The false flag
        /// marks that fallback as a missing view model rather than a chosen color.
        /// </summary>
        static (Xamarin.Forms.Color CurrentColor, bool _) GetCurrentColor(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                return (((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).CurrentColor, true);
            }
            return (default(global::Xamarin.Forms.Color), false);
        }

        static object CurrentColorSource(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        /// <summary>
        /// One-step read of SelectCurrentColorCommand, returning (null, false) when there is no
        /// view model.
        /// </summary>
        static (Xamarin.Forms.Command SelectCurrentColorCommand, bool _) GetSelectCurrentColorCommand(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                return (((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).SelectCurrentColorCommand, true);
            }
            return (default(global::Xamarin.Forms.Command), false);
        }

        static object SelectCurrentColorCommandSource(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        /// <summary>
        /// Read-only one-step access to PreviewColor, with the same default(Color) fallback and
        /// false flag as GetCurrentColor.
        /// </summary>
        static (Xamarin.Forms.Color PreviewColor, bool _) GetPreviewColor(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                return (((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).PreviewColor, true);
            }
            return (default(global::Xamarin.Forms.Color), false);
        }

        static object PreviewColorSource(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }

        /// <summary>
        /// One-step read of SelectPreviewColorCommand, following the same rules as the other
        /// command getters.
        /// </summary>
        static (Xamarin.Forms.Command SelectPreviewColorCommand, bool _) GetSelectPreviewColorCommand(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            var bindingTarget = (object)viewModel;
            if (viewModel != null)
            {
                return (((global::soldaRo.ViewModels.ServerSettingsViewModel)bindingTarget).SelectPreviewColorCommand, true);
            }
            return (default(global::Xamarin.Forms.Command), false);
        }

        /// <summary>
        /// Like every one-step source in this group of members, it returns its argument unchanged,
        /// including null.
        /// </summary>
        static object SelectPreviewColorCommandSource(global::soldaRo.ViewModels.ServerSettingsViewModel viewModel)
        {
            return viewModel;
        }
        #endregion
    }
}
