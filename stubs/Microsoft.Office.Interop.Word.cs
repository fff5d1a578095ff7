// Stands in for Office's interop assemblies, which no registry serves; Word and Excel are host
// programs not rebuilt here. It holds only the members the engines call.

using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Every interface here shares one Guid, Dispatch.IID, unlike Word's interop assembly, which
    /// gives each interface its own.
    /// </summary>
    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Application
    {
        /// <summary>
        /// Visible is set-only here, while Word's Visible can also be read.
        /// </summary>
        bool Visible { set; }
        string Build { get; }
        Documents Documents { get; }
        /// <summary>
        /// Quit takes only SaveChanges here, while Word's also takes optional OriginalFormat and
        /// RouteDocument.
        /// </summary>
        void Quit([Optional] ref object SaveChanges);
    }

    /// <summary>
    /// This stub lacks the CoClass attribute that Word's Application carries, so it cannot be
    /// created with new.
    /// </summary>
    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application : _Application
    {
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Documents
    {
        /// <summary>
        /// Word's Open takes many more optional arguments than these three.
        /// </summary>
        Document Open(ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly);
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Document
    {
        Range Content { get; }
        /// <summary>
        /// Word's SaveAs2 and ExportAsFixedFormat take many more optional arguments than the stub
        /// declares.
        /// </summary>
        void SaveAs2([Optional] ref object FileName, [Optional] ref object FileFormat, [Optional] ref object LockComments, [Optional] ref object Password);
        void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat);
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
        string Text { get; set; }
        int Start { get; }
        int End { get; set; }
        int StoryLength { get; }
        Range Duplicate { get; }
        Paragraphs Paragraphs { get; }
        Characters Characters { get; }
        Fields Fields { get; }
        ContentControls ContentControls { get; }
        InlineShapes InlineShapes { get; }
        Cells Cells { get; }
        /// <summary>
        /// Word's indexed property XML[DataOnly].
        /// </summary>
        [IndexerName("XML")]
        string this[bool DataOnly] { get; }
        /// <summary>
        /// Move returns void here, while Word's returns the count of units moved and also takes an
        /// optional Count.
        /// </summary>
        void Move([Optional] ref object Unit);
        void Collapse(ref object Direction);
        void EndOf(ref object Unit, ref object Extend);
        void Delete([Optional] ref object Unit, [Optional] ref object Count);
        void Expand(ref object Unit);
        void MoveEnd(ref object Unit, ref object Count);
        void MoveStart(ref object Unit, ref object Count);
        Range Next(ref object Unit, ref object Count);
        Range Previous(ref object Unit, ref object Count);
        void InsertXML(string XML);
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Paragraphs
    {
        Paragraph First { get; }
        int Count { get; }
        Paragraph this[int Index] { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Paragraph
    {
        Range Range { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Characters
    {
        Range Last { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Fields : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Field
    {
        bool Locked { get; set; }
        Range Code { get; }
        Range Result { get; }
        WdFieldType Type { get; }
        void Unlink();
        void Update();
        void Delete();
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ContentControls : IEnumerable
    {
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ContentControl
    {
        ContentControl ParentContentControl { get; }
        WdContentControlType Type { get; }
        WdContentControlLevel Level { get; }
        string Title { get; }
        bool LockContentControl { get; set; }
        Range Range { get; }
        string RepeatingSectionItemTitle { get; }
        RepeatingSectionItemColl RepeatingSectionItems { get; }
        void Delete(bool DeleteContents);
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface RepeatingSectionItemColl
    {
        RepeatingSectionItem this[int Index] { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface RepeatingSectionItem
    {
        Range Range { get; }
        RepeatingSectionItem InsertItemAfter();
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface InlineShapes
    {
        int Count { get; }
        InlineShape this[int Index] { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface InlineShape
    {
        MsoTriState HasChart { get; }
        Chart Chart { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Chart
    {
        ChartData ChartData { get; }
        SeriesCollection SeriesCollection();
        void Refresh();
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ChartData
    {
        object Workbook { get; }

        void Activate();
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface SeriesCollection
    {
        int Count { get; }
        Series this[object Index] { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Series
    {
        string Name { get; }
        ChartFormat Format { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ChartFormat
    {
        FillFormat Fill { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FillFormat
    {
        ColorFormat ForeColor { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ColorFormat
    {
        int RGB { get; set; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Cells
    {
        Cell this[int Index] { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Cell
    {
        Shading Shading { get; }
        Borders Borders { get; }
        void Delete(ref object ShiftCells);
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Shading
    {
        WdColor BackgroundPatternColor { set; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Borders
    {
        Border this[WdBorderType Index] { get; }
    }

    [ComImport, Guid(Dispatch.IID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Border
    {
        WdLineStyle LineStyle { set; }
        WdLineWidth LineWidth { set; }
    }

    public enum WdExportFormat
    {
        wdExportFormatPDF = 17
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0
    }

    public enum WdUnits
    {
        wdCharacter = 1,
        wdParagraph = 4,
        wdRow = 10
    }

    public enum WdCollapseDirection
    {
        wdCollapseEnd = 0,
        wdCollapseStart = 1
    }

    public enum WdMovementType
    {
        wdExtend = 1
    }

    public enum WdContentControlType
    {
        wdContentControlGroup = 7,
        wdContentControlRepeatingSection = 9
    }

    public enum WdContentControlLevel
    {
        wdContentControlLevelParagraph = 1,
        wdContentControlLevelRow = 2
    }

    /// <summary>
    /// Names matter: FieldUtility.ParseSyntax takes the keyword length from them.
    /// </summary>
    public enum WdFieldType
    {
        wdFieldNextIf = 42,
        wdFieldMergeRec = 44,
        wdFieldMergeField = 59,
        wdFieldMergeSeq = 75,
        wdFieldCompare = 80,
        wdFieldGreetingLine = 94
    }

    /// <summary>
    /// WdColor, WdBorderType and WdLineWidth have no members here, unlike Word's, which name the
    /// colours, border sides and widths.
    /// </summary>
    public enum WdColor
    {
    }

    public enum WdBorderType
    {
    }

    public enum WdLineStyle
    {
        wdLineStyleNone = 0
    }

    public enum WdLineWidth
    {
    }

    /// <summary>
    /// Names matter: StyleRefModel parses them from the template.
    /// </summary>
    public enum WdDeleteCells
    {
        wdDeleteCellsShiftLeft = 0,
        wdDeleteCellsShiftUp = 1,
        wdDeleteCellsEntireRow = 2,
        wdDeleteCellsEntireColumn = 3
    }
}
