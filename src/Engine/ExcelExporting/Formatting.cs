/*
 * Extension that reads the workbook's custom property PostFormatRange as a range address on the
 * first worksheet and autofits the height of each row holding a wrap-text cell; a missing property
 * or bad address ends it silently.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Runtime.InteropServices;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace ECOPES.Engine.ExcelExporting
{
    public static class Formatting
    {
        public static void AutoFitToWrapTextCell(this Workbook workbook)
        {
            Range cells = null;
            try
            {
                string name = $"{workbook.CustomDocumentProperties["PostFormatRange"].Value}";
                cells = workbook.Worksheets[1].Range[name];
            }
            catch (COMException) { return; }

            foreach (Range cell in cells)
            {
                if (cell.WrapText)
                {
                    cell.EntireRow.AutoFit();
                }
            }
        }
    }
}
