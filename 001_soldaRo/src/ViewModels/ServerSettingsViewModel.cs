/*
 * Backs the screen for editing one server settings entry: background image, two colors, background
 * opacity, delete, copy and sharing an export file. Each command property builds a new Command on
 * every read and changes the shared ServerSettingsModel in place. The color pickers and the reset
 * raise PreviewColor or CurrentColor changes so that bound views refresh. Delete and copy only set
 * IsDeleted or IsCopy and run BackCommand, leaving the caller to read those flags after the page
 * closes.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using soldaRo.Models;
using System.Net.Http;
using System.IO;
using System.Runtime.InteropServices;
using soldaRo.Controls;
using soldaRo.Services;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Debug = System.Diagnostics.Debug;
using soldaRo.Views;

namespace soldaRo.ViewModels
{
    public class ServerSettingsViewModel : BaseViewModel
    {
        public ServerSettingsViewModel(ServerSettingsModel settings)
        {
            Settings = settings;
        }

        private ServerSettingsModel _settings;
        public ServerSettingsModel Settings
        {
            get => _settings;
            private set
            {
                if (Equals(_settings, value))
                {
                    return;
                }

                _settings = value;
                // Swapping the model invalidates every value read from it, so each dependent
                // property is announced before Settings itself.
                FirePropertyChanged(nameof(ResetColorToDefaultCommand));
                FirePropertyChanged(nameof(PreviewColor));
                FirePropertyChanged(nameof(CurrentColor));
                FirePropertyChanged(nameof(BgAlphaValue));
                FirePropertyChanged(nameof(BgAlphaText));

                FirePropertyChanged(nameof(Settings));
            }
        }

        private bool _isDeleted;
        public bool IsDeleted
        {
            get => _isDeleted;
            set
            {
                if (_isDeleted == value)
                {
                    return;
                }

                _isDeleted = value;
                FirePropertyChanged(nameof(IsDeleted));
            }
        }

        private bool _isCopy;
        public bool IsCopy
        {
            get => _isCopy;
            set
            {
                if (_isCopy == value)
                {
                    return;
                }

                _isCopy = value;
                FirePropertyChanged(nameof(IsCopy));
            }
        }

        public Command SelectBackgroundCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // A null result from the picker leaves the settings unchanged.
                    var result = await FilePicker.PickAsync(PickOptions.Images);
                    if (result == null)
                    {
                        return;
                    }

                    // The true argument makes the Skia stream dispose the picked file's stream
                    // along with it.
                    using (var stream = new SKManagedStream(await result.OpenReadAsync(), true))
                    {
                        using (var original = SKBitmap.Decode(stream))
                        {
                            // A file that Skia cannot decode as an image ends the command without
                            // changing anything.
                            if (original == null)
                            {
                                return;
                            }

                            int width, height;
                            // Landscape images get the shorter page side as their width. All
                            // others, squares included, get the longer page side as their height.
                            // The other side keeps the aspect ratio, using integer division.
                            // Example: 4000x3000 on a 400x800 page gives 400x300, and 3000x4000 on
                            // the same page gives 600x800.
                            if (original.Width > original.Height)
                            {
                                width = (int)(Application.Current.MainPage.Width < Application.Current.MainPage.Height
                                    ? Application.Current.MainPage.Width
                                    : Application.Current.MainPage.Height);
                                height = original.Height * width / original.Width;
                            }
                            else
                            {
                                height = (int)(Application.Current.MainPage.Height > Application.Current.MainPage.Width
                                    ? Application.Current.MainPage.Height
                                    : Application.Current.MainPage.Width);
                                width = original.Width * height / original.Height;
                            }
                            using (var resized = original.Resize(new SKImageInfo(width, height), SKFilterQuality.High))
                            {
                                if (resized == null)
                                {
                                    throw new ArgumentNullException(nameof(resized));
                                }

                                using (var image = SKImage.FromBitmap(resized))
                                {
                                    if (image == null)
                                    {
                                        throw new ArgumentNullException(nameof(image));
                                    }
                                    // Each pick gets a new GUID file name in the app data folder,
                                    // and BgPath is set before the bytes are written.
                                    Settings.BgPath = Path.Combine(
                                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                        $"{Guid.NewGuid()}.jpg");
                                    var jpegStream = new MemoryStream();
                                    // 100 is the highest quality value Skia takes for JPEG
                                    // encoding.
                                    image.Encode(SKEncodedImageFormat.Jpeg, 100).SaveTo(jpegStream);
                                    File.WriteAllBytes(Settings.BgPath, jpegStream.ToArray());
                                    jpegStream.Dispose();
                                }
                            }
                        }
                    }
                });
            }
        }

        public Command ResetColorToDefaultCommand
        {
            get
            {
                return new Command(()=> 
                {
                    try
                    {
                        // Any error while deleting the file is swallowed, and the colors are reset
                        // afterwards in every case.
                        if (!string.IsNullOrEmpty(Settings.BgPath) && File.Exists(Settings.BgPath))
                        {
                            File.Delete(Settings.BgPath);
                        }

                        Settings.BgPath = null;
                    }
                    catch
                    {
                    }
                    // These literals are the same as the fallbacks that PreviewColor and
                    // CurrentColor use when the model holds null.
                    Settings.PreviewColor = "#2DAA79";
                    Settings.CurrentColor = "#81c7f8";

                    FirePropertyChanged(nameof(PreviewColor));
                    FirePropertyChanged(nameof(CurrentColor));
                });
            }
        }

        public Command SelectCurrentColorCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var view = new SelectColorView
                    {
                        SelectedColor = CurrentColor
                    };
                    // BackNotification is set before navigating, so the chosen color is written
                    // back as a hex string when the picker returns.
                    view.BackNotification = () =>
                    {
                        Settings.CurrentColor = view.SelectedColor.ToHex();
                        FirePropertyChanged(nameof(CurrentColor));
                    };

                    await NavigationService.Instance.NavigateModalAsync(view);
                });
            }
        }

        public Command SelectPreviewColorCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var view = new SelectColorView
                    {
                        SelectedColor = PreviewColor
                    };
                    // Same flow as the current color, applied to the preview color.
                    view.BackNotification = () =>
                    {
                        Settings.PreviewColor = view.SelectedColor.ToHex();
                        FirePropertyChanged(nameof(PreviewColor));
                    };
                    
                    await NavigationService.Instance.NavigateModalAsync(view);
                });
            }
        }

        public Command DeleteSettingsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The question is the localized word followed by a question mark, with an
                    // empty second text.
                    if (await NavigationService.Instance.DisplayYesNoDialogBoxAsync(LocalizationService.Instance.GetLocalization("wordDelete") + "?", ""))
                    {
                        SettingsService.Instance.DeleteServerSettings(Settings);
                        try
                        {
                            // File.Delete throws on a null or empty BgPath. That exception and any
                            // I/O error are swallowed, so the deletion still finishes.
                            File.Delete(Settings.BgPath);
                        }
                        catch
                        {
                        }

                        // The flag is set before BackCommand, so it is already true when the
                        // previous page reacts.
                        IsDeleted = true;
                        BackCommand?.Execute(null);
                    }
                });
            }
        }

        public Command CopySettingsCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsCopy = true;
                    BackCommand?.Execute(null);
                });
            }
        }

        public Command ShareSettingsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The period comes from the global indicator settings, comparison and language
                    // come from the app settings, and Server is this model, so the export combines
                    // this entry with app-wide options.
                    var indicatorSettings = IndicatorService.GetIndicatorGlobalSettings();
                    var exportOptions = new ExportSettingsModel
                    {
                        PeriodType = IndicatorService.GetIndicatorGlobalSettings().Period,
                        ApplicationSettings = new ApplicationSettingsModel
                        {
                            CompareWithLastYear = SettingsService.Instance.ApplicationSettings.CompareWithLastYear,
                            Server = Settings,
                            LangCode = SettingsService.Instance.ApplicationSettings.LangCode,
                        }
                    };

                    // The custom period range is exported only when the period type is Custom.
                    if (exportOptions.PeriodType == PeriodType.Custom)
                    {
                        exportOptions.CustomPeriod = indicatorSettings.CustomPeriod;
                    }

                    exportOptions.TelegramBotSettings = TelegramBotService.GetSettings();

                    var str = JsonConvert.SerializeObject(exportOptions);
                    // The export always uses the same cache file name, so each share overwrites
                    // the previous file.
                    var fileName = Path.Combine(FileSystem.CacheDirectory, "settings.iikoinfo2");
                    File.WriteAllText(fileName, str);


                    try
                    {
                        // Any exception from the share request is swallowed.
                        await Share.RequestAsync(new ShareFileRequest
                        {
                            Title = LocalizationService.Instance.GetLocalization("exportMessageTitle"),
                            File = new ShareFile(fileName, "application/octet-stream")
                        });
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Parses the stored hex text, or the default literal when the model holds none.
        /// </summary>
        public Color PreviewColor => Color.FromHex(Settings.PreviewColor ?? "#2DAA79");

        public Color CurrentColor => Color.FromHex(Settings.CurrentColor ?? "#81c7f8");

        public int BgAlphaValue
        {
            // Opacity is a fraction stored on the model, while the slider works in whole percent.
            // Example: 0.456 gives Math.Round(45.6) = 46, and setting 37 stores 0.37.
            get => (int)Math.Round(_settings.Opacity * 100);
            set
            {
                // The comparison uses the rounded getter, so a value that rounds to the current
                // percent changes nothing.
                if (BgAlphaValue == value)
                {
                    return;
                }

                _settings.Opacity = value / 100.0;
                FirePropertyChanged(nameof(BgAlphaText));
                FirePropertyChanged(nameof(BgAlphaValue));
            }
        }

        /// <summary>
        /// Shows the percent followed by a space and the sign, such as "37 %".
        /// </summary>
        public string BgAlphaText => $"{BgAlphaValue} %";
    }
}
