/*
 * Shows a report's detail grid on a page and gives it a menu for grouping, theming and export. The
 * constructor builds the view model from the report settings, the grid and the date range. It then
 * forwards the page's size changes and the grid's scroll-state changes to that view model, so the
 * view model reacts to both. OnSizeAllocated spreads the page width evenly over the columns. The
 * action-sheet menu collapses or expands groups, switches between the nested Dark and Light grid
 * styles, or writes the grid to an Excel file and opens the system share sheet for it.
 */
using soldaRo.ViewModels.Reports;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms.Exporting;
using Syncfusion.XlsIO;
using Syncfusion.Pdf;
using soldaRo.Models;
using soldaRo.Models.Report;
using soldaRo.Services;

namespace soldaRo.Views
{
    using Xamarin.Forms.Xaml;

    // Cтраницы, посвященные деталям отчета
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportDetailView : ContentPage
    {
        // ViewModel
        ReportDetailViewModel _viewModel;

        // Конструктор
        public ReportDetailView(ReportSettingsModel settings, DateRange dateRange)
        {
            // InitializeComponent creates the XAML-named elements, so DataGrid and BgImage must
            // not be touched before it runs.
            InitializeComponent();

            // Устанавливаем тему как светлая
            DataGrid.GridStyle = new Light();

            // Настраиваем оформление
            BgImage.Opacity = SettingsService.Instance.GetBgOpacity();
            BgImage.Source = SettingsService.Instance.GetBgImage();

            // ViewModel
            BindingContext = _viewModel = new ReportDetailViewModel(settings, DataGrid, dateRange);
            // The handlers are attached only after _viewModel is assigned, because both forward
            // straight to it and would otherwise meet a null reference.
            this.SizeChanged += OnSizeChange;
            DataGrid.ScrollStateChanged += DataGrid_ScrollStateChanged;
        }

        // Событие изменения состояния прокрутки сетки
        private void DataGrid_ScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
            _viewModel.Grid_ScrollStateChanged(sender, e);

        }

        // Событие изменения размеров страницы
        private void OnSizeChange(object sender, EventArgs e)
        {
            _viewModel.OnSizeChanged(sender, e);
        }

        // Установка размеров колонок
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // 25 units are held back from the width and the rest is split in four. For example, a
            // width of 425 gives each column (425 - 25) / 4 = 100. Every column in the grid gets
            // this same width, whatever their count.
            double columnWidth = ((width - 25) / 4);
            foreach (GridColumn column in DataGrid.Columns)
            {
                column.Width = columnWidth;
            }
        }

        // Показать меню
        private async void OnShowMenu(object sender, EventArgs e)
        {
            // Настройка кнопок
            string[] buttonTexts =
                {
                LocalizationService.Instance.GetLocalization("collapseAll"),
                LocalizationService.Instance.GetLocalization("expandAll"),
                LocalizationService.Instance.GetLocalization("darkMode"),
                LocalizationService.Instance.GetLocalization("lightMode"),
                LocalizationService.Instance.GetLocalization("excelExport"),

            };

            // Показываем alert
            string choice = await DisplayActionSheet("", LocalizationService.Instance.GetLocalization("navBarBtnCancel"), "", buttonTexts);

            // Скрытие группировок
            if (choice == LocalizationService.Instance.GetLocalization("collapseAll"))
            {
                // The chosen text is matched against the same localized strings used to build the
                // sheet. Any other answer, such as Cancel or a dismissed sheet, falls through
                // every branch and nothing happens.
                if (DataGrid != null)
                {
                    DataGrid.CollapseAllGroup();
                }
            }

            // Развертывание группировок
            else if (choice == LocalizationService.Instance.GetLocalization("expandAll"))
            {
                if (DataGrid != null)
                {
                    DataGrid.ExpandAllGroup();
                }
            }

            // Применение темной темы
            else if (choice == LocalizationService.Instance.GetLocalization("darkMode"))
            {
                try
                {
                    // The new style is set before the view model rebuilds the columns and their
                    // widths, so the rebuild runs with the dark style already on the grid. Any
                    // exception from these three steps is caught and discarded.
                    DataGrid.GridStyle = new Dark();
                    _viewModel.CreateTableColumns();
                    _viewModel.UpdateColumnsWidths(true, true);
                }
                catch { }
            }

            // Применение светлой темы
            else if (choice == LocalizationService.Instance.GetLocalization("lightMode"))
            {
                try
                {
                    // Same order as the dark case, using the Light style that the constructor also
                    // applies.
                    DataGrid.GridStyle = new Light();
                    _viewModel.CreateTableColumns();
                    _viewModel.UpdateColumnsWidths(true, true);
                }
                catch { }
            }

            // Экспорт в excel
            else if (choice == LocalizationService.Instance.GetLocalization("excelExport"))
            {
                DataGridExcelExportingController dataGridExcelExportingController = new DataGridExcelExportingController();
                // The exporting controller returns an ExcelEngine holding the grid as a workbook.
                // Both the engine and the memory stream are disposed when the block ends, which is
                // after the share request has completed.
                using (ExcelEngine excelEngine = dataGridExcelExportingController.ExportToExcel(DataGrid))
                using (MemoryStream stream = new MemoryStream())
                {
                    IWorkbook workbook = excelEngine.Excel.Workbooks[0];
                    // The first workbook is saved into memory and closed before its bytes are
                    // written to disk.
                    workbook.SaveAs(stream);
                    workbook.Close();
                    string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), _viewModel.Settings.Title + ".xlsx");
                    // The file is placed in the MyDocuments folder under the report title plus
                    // .xlsx; for example, a title Sales gives Sales.xlsx. File.WriteAllBytes
                    // replaces any earlier export with the same title.
                    File.WriteAllBytes(filePath, stream.ToArray());
                    // The share request carries the file path, so the file has to be written to
                    // disk before this call.
                    await Share.RequestAsync(new ShareFileRequest(_viewModel.Settings.Title, new ShareFile(filePath)));
                }
            }

            // Экспорт в PDF
            else if (choice == LocalizationService.Instance.GetLocalization("pdfExport"))
            {
                DataGridPdfExportingController pdfExport = new DataGridPdfExportingController();
                using (MemoryStream stream = new MemoryStream())
                {
                    DataGridPdfExportOption options = new DataGridPdfExportOption();
                    options.FitAllColumnsInOnePage = true;
                    PdfDocument document = pdfExport.ExportToPdf(DataGrid, options);
                    
                    document.Save(stream);
                    document.Close(true);
                    string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), _viewModel.Settings.Title + ".pdf");

                    File.WriteAllBytes(filePath, stream.ToArray());

                    await Share.RequestAsync(new ShareFileRequest(_viewModel.Settings.Title, new ShareFile(filePath)));

                }
            }
        }


        // Класс темной темы
        private class Dark : DataGridStyle
        {
            // Изменение цвета заголовка
            public override Color GetHeaderBackgroundColor()
            {
                // The header, caption summary and table summary backgrounds all use RGB 30, 43, 56
                // with white text, so summary rows look like headers.
                return Color.FromRgb(30, 43, 56);
            }

            // Изменение цвета текста заголовка
            public override Color GetHeaderForegroundColor()
            {
                return Color.FromRgb(255, 255, 255);
            }

            // Изменение цвета строк
            public override Color GetRecordBackgroundColor()
            {
                // Records and alternating rows use two close blue-grey shades, 39, 52, 69 and 50,
                // 62, 78, so neighbouring rows stay distinguishable with white text on both.
                return Color.FromRgb(39, 52, 69);
            }

            // Изменение цвета строк
            public override Color GetAlternatingRowBackgroundColor()
            {
                return Color.FromRgb(50, 62, 78);
            }

            // Изменение цвета текста
            public override Color GetRecordForegroundColor()
            {
                return Color.FromRgb(255, 255, 255);
            }

            // Изменение цвета выделения строки
            public override Color GetSelectionBackgroundColor()
            {
                // The selected row is shown in a brighter blue, 42, 159, 214, that stands out from
                // both row shades, with the text kept white.
                return Color.FromRgb(42, 159, 214);
            }

            // Изменение цвета текста выделения
            public override Color GetSelectionForegroundColor()
            {
                return Color.FromRgb(255, 255, 255);
            }

            // Цвет фона строки итогов
            public override Color GetCaptionSummaryRowBackgroundColor()
            {
                return Color.FromRgb(30, 43, 56);
            }

            // Цвет текста строки итогов
            public override Color GetCaptionSummaryRowForegroundColor()
            {
                return Color.FromRgb(255, 255, 255);
            }

            // Цвет разделителей
            public override Color GetBorderColor()
            {
                return Color.FromRgb(81, 83, 82);
            }

            // Цвет кнопки загрузки
            public override Color GetLoadMoreViewBackgroundColor()
            {
                return Color.FromRgb(242, 242, 242);
            }

            // Цвет текста кнопки загрузки
            public override Color GetLoadMoreViewForegroundColor()
            {
                return Color.FromRgb(34, 31, 31);
            }

            // Цвет фона таблицы итогов
            public override Color GetTableSummaryBackgroundColor()
            {
                return Color.FromRgb(30, 43, 56);
            }

            // Цвет текста таблицы итогов
            public override Color GetTableSummaryForegroundColor()
            {
                return Color.FromRgb(255, 255, 255);
            }
        }

        // Класс светлой темы
        class Light : DefaultStyle
        {
            // Цвет строки
            public override Color GetAlternatingRowBackgroundColor()
            {
                // Light keeps DefaultStyle for everything except three colours: a near-white
                // alternate row and the same light grey, 238, 240, 240, for both kinds of summary
                // row.
                return Color.FromRgb(250, 250, 250);
            }

            // Цвет фона таблицы итогов
            public override Color GetTableSummaryBackgroundColor()
            {
                return Color.FromRgb(238, 240, 240);
            }

            // Цвет фона строки итогов
            public override Color GetCaptionSummaryRowBackgroundColor()
            {
                return Color.FromRgb(238, 240, 240);
            }
        }

    }
}
