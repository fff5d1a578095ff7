/*
 * Handles field switches that format the table cell holding the field: background shading,
 * borders, or deleting the cell. Each method reads its switch from FieldUtility.ParseSyntax and
 * acts on the first cell of the field result. Every method ends with the field removed.
 */
using ECOPES.Engine.WordReporting.Entity;
using ECOPES.Engine.WordReporting.Utility;
using Microsoft.Office.Interop.Word;
using System;

namespace ECOPES.Engine.WordReporting.FieldComponent
{
    public static class StyleRefModel
    {
        public static void ApplyStyle<T>(this Field field, DataSource<T> data)
            where T : class, new()
        {
            var (_, arguments) = FieldUtility.ParseSyntax(field);
            if (arguments.TryGetValue('c', out string hexadecimalColor)
                && hexadecimalColor != "")
            {
                // The c value is turned into a WdColor by Helper.ReverseEndian.
                field.Result.Cells[1].Shading.BackgroundPatternColor = (WdColor)Helper.ReverseEndian(hexadecimalColor);
            }
            field.Delete();
        }

        public static void SetCellStyle<T>(this Field field, DataSource<T> data)
            where T : class, new()
        {
            var (_, arguments) = FieldUtility.ParseSyntax(field);
            if (arguments.TryGetValue('b', out string borderStyle)
                && borderStyle != "")
            {
                Cell operand = field.Result.Cells[1];
                // List positions map to -1, -2, -3 and -4, which are wdBorderTop, wdBorderLeft,
                // wdBorderBottom and wdBorderRight. For example, 0,,8 removes the top border,
                // skips the left one, and sets the bottom one to 8, wdLineWidth100pt. Entries that
                // are not integers are ignored.
                var borderConfigArray = borderStyle.Split(',');
                for (int j = 0; j < borderConfigArray.Length; ++j)
                {
                    var borderType = (WdBorderType)(-(j + 1));
                    var borderConfigStr = borderConfigArray[j].Trim();
                    if (borderConfigStr == "")
                        continue;
                    if (borderConfigStr == "0")
                    {
                        operand.Borders[borderType].LineStyle = WdLineStyle.wdLineStyleNone;
                    }
                    else if (int.TryParse(borderConfigStr, out int width))
                    {
                        operand.Borders[borderType].LineWidth = (WdLineWidth)width;
                    }
                }
            }
            field.Delete();
        }

        public static void SetStyleForCell(this Field field)
        {
            var (_, arguments) = FieldUtility.ParseSyntax(field);
            Cell cell = field.Result.Cells[1];
            // The d value is parsed case-insensitively as a WdDeleteCells name or number.
            if (arguments.TryGetValue('d', out string styleSetting)
                && Enum.TryParse(styleSetting, true, out WdDeleteCells deleteMethod))
            {
                // Deleting the cell takes the field inside it along, so the field is nulled to
                // skip the later Delete.
                field = null;
                cell.Delete(deleteMethod);
            }
            field?.Delete();
        }
    }
}
