// Stands in for Syncfusion XlsIO (not served here): the ExcelEngine -> IApplication -> IWorkbooks[0] -> IWorkbook chain that
// the grid's Excel export hands back, backed by a ClosedXML workbook. SaveAs writes a real .xlsx.
using System;
using System.IO;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook this[int index] { get; }
    }

    public interface IWorkbook
    {
        void SaveAs(Stream stream);
        void Close();
    }

    public sealed class ExcelEngine : IDisposable, IApplication, IWorkbooks, IWorkbook
    {
        private XLWorkbook _book;

        internal ExcelEngine(XLWorkbook book)
        {
            _book = book;
        }

        public IApplication Excel => this;

        IWorkbooks IApplication.Workbooks => this;

        IWorkbook IWorkbooks.this[int index] => index == 0 ? this : throw new ArgumentOutOfRangeException(nameof(index));

        void IWorkbook.SaveAs(Stream stream)
        {
            if (_book == null)
            {
                throw new ObjectDisposedException(nameof(IWorkbook));
            }
            _book.SaveAs(stream);
        }

        void IWorkbook.Close() => Dispose();

        public void Dispose()
        {
            _book?.Dispose();
            _book = null;
        }
    }
}

// Only imported (MainView.xaml.cs); one type so the namespace exists.
namespace Syncfusion.XlsIO.Implementation.PropertiesContainer
{
    public static class PropertiesContainerInfo
    {
    }
}
