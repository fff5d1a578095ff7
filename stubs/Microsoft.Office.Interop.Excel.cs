// Stands in for Office's interop assemblies, which no registry serves; Word and Excel are host
// programs not rebuilt here. It holds only the members the engines call.

using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
        /// <summary>
        /// This stub only sets Visible, whereas Excel's Application also lets it be read.
        /// </summary>
        bool Visible { set; }
        string Version { get; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbooks
    {
        Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly);
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Workbook
    {
        Sheets Worksheets { get; }
        dynamic CustomDocumentProperties { get; }
        /// <summary>
        /// Here Filename, FileFormat, Password and AccessMode must be passed, whereas in Excel
        /// every SaveAs argument is optional and AccessMode defaults to xlNoChange.
        /// </summary>
        void SaveAs(object Filename, object FileFormat, object Password, [Optional] object WriteResPassword,
            [Optional] object ReadOnlyRecommended, [Optional] object CreateBackup, XlSaveAsAccessMode AccessMode);
        void Close([Optional] object SaveChanges);
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbook : _Workbook
    {
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Sheets
    {
        Worksheet this[object Index] { get; }
    }

    /// <summary>
    /// Range[Cell1, Cell2] is an indexed property, which C# cannot declare; WorksheetRanges
    /// supplies it.
    /// </summary>
    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Worksheet
    {
        Range Cells { get; }
        Range UsedRange { get; }
        ListObjects ListObjects { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range : IEnumerable
    {
        Range this[object RowIndex, object ColumnIndex] { get; }
        /// <summary>
        /// Value and Value2 can only be set in this stub, whereas Excel's Range also reads them.
        /// </summary>
        object Value { set; }
        object Value2 { set; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        int Count { get; }
        dynamic WrapText { get; }
        void ClearContents();
        void AutoFit();
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ListObjects
    {
        ListObject this[object Index] { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ListObject
    {
        void Resize(Range Range);
    }

    /// <summary>
    /// Calls Excel's Worksheet.Range late-bound.
    /// </summary>
    public readonly struct WorksheetRange
    {
        private readonly Worksheet worksheet;

        public WorksheetRange(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public Range this[object Cell1, object Cell2 = null]
            => Cell2 == null ? ((dynamic)worksheet).Range[Cell1] : ((dynamic)worksheet).Range[Cell1, Cell2];
    }

    public enum XlFileFormat
    {
        xlOpenXMLWorkbook = 51
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public enum XlFixedFormatType
    {
        xlTypePDF = 0
    }
}

/// <summary>
/// In the global namespace so that every engine file reaches worksheet.Range[...], including those
/// that name Excel types in full.
/// </summary>
public static class WorksheetRanges
{
    extension(Microsoft.Office.Interop.Excel.Worksheet worksheet)
    {
        public Microsoft.Office.Interop.Excel.WorksheetRange Range => new(worksheet);
    }
}
