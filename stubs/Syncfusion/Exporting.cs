// Stands in for Syncfusion's SfDataGrid exporting (not served here). Excel: one sheet, a header row with each column's
// HeaderText, then one row per ItemsSource item, each cell read by the column's MappingName (a dictionary key, or a
// property path on an object), written through ClosedXML. PDF: not reachable in the app (no menu offers it), so unsupported.
using System;
using System.Collections;
using System.Linq;
using ClosedXML.Excel;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;

namespace Syncfusion.SfDataGrid.XForms.Exporting
{
    public class DataGridExcelExportingController
    {
        public ExcelEngine ExportToExcel(SfDataGrid grid)
        {
            var book = new XLWorkbook();
            var sheet = book.AddWorksheet("Sheet1");
            var columns = grid.Columns.ToList();
            for (var c = 0; c < columns.Count; c++)
            {
                sheet.Cell(1, c + 1).Value = columns[c].HeaderText ?? columns[c].MappingName;
                sheet.Cell(1, c + 1).Style.Font.Bold = true;
            }
            var r = 2;
            foreach (var row in grid.ItemsSource as IEnumerable ?? new object[0])
            {
                for (var c = 0; c < columns.Count; c++)
                {
                    sheet.Cell(r, c + 1).Value = XLCellValue.FromObject(GetValue(row, columns[c].MappingName));
                }
                r++;
            }
            return new ExcelEngine(book);
        }

        private static object GetValue(object row, string mappingName)
        {
            if (row is IDictionary dictionary)
            {
                return mappingName != null && dictionary.Contains(mappingName) ? dictionary[mappingName] : null;
            }
            foreach (var name in (mappingName ?? "").Split('.'))
            {
                row = row?.GetType().GetProperty(name)?.GetValue(row);
            }
            return row;
        }
    }

    public class DataGridPdfExportOption
    {
        public bool FitAllColumnsInOnePage { get; set; }
    }

    public class DataGridPdfExportingController
    {
        public PdfDocument ExportToPdf(SfDataGrid grid, DataGridPdfExportOption option) => throw new NotSupportedException("PDF export is not part of this stand-in.");
    }
}

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        public void Save(System.IO.Stream stream) => throw new NotSupportedException();

        public void Close(bool completely)
        {
        }
    }
}
