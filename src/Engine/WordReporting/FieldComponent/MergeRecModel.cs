/*
 * Fills the chart that follows a MergeRec field with data from the source. The field names either
 * a property holding an object[,] or a SELECT query run over the records. The values are written
 * into the chart's embedded Excel sheet from A1, the sheet's first table is resized to them, and
 * the chart is refreshed. With the c switch, series colours are read before the update and
 * restored by series name afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using ECOPES.Engine.WordReporting.Entity;
using ECOPES.Engine.WordReporting.Utility;
using Range = Microsoft.Office.Interop.Word.Range;

namespace ECOPES.Engine.WordReporting.FieldComponent
{
    public static class MergeRecModel
    {
        public static void FillChartSpreadsheet<T>(this Field field, DataSource<T> data)
            where T : class, new()
        {
            // The range must hold exactly one inline shape, and that shape must be a chart, or
            // this throws.
            Range next = RangeOperation.ExpandToNextParagraph(field.Result, 1);
            if (next.InlineShapes.Count != 1 || next.InlineShapes[1].HasChart != MsoTriState.msoTrue)
            {
                throw new NotSupportedException("Chart is not found within the next paragraph of MergeRec field!");
            }
            Chart chart = next.InlineShapes[1].Chart;

            var (syntax, arguments) = FieldUtility.ParseSyntax(field);

            var values = GetChartData(syntax, data);

            // Colours are captured before the data changes, so series that keep the same name keep
            // their colour.
            Dictionary<string, int> presetColors = null;
            if (arguments.ContainsKey('c'))
            {
                presetColors = GetPresetColours(chart);
            }
            chart.UpdateChartData(values).ApplySeriesColors(presetColors);

            // The field's paragraph, the first in the range, is removed once the chart is filled.
            next.Paragraphs[1].Range.Delete();
        }

        private static object[,] GetChartData<T>(string argument, DataSource<T> data)
            where T : class, new()
        {

            // Text starting with SELECT and a space, in any case, is run through Repository over
            // all records, and a null result throws ReportingException with the error text.
            // Anything else names a property of datum whose value must be object[,].
            if (argument.StartsWith("SELECT ", StringComparison.OrdinalIgnoreCase))
            {
                return new Repository<T>().QueryResultSet(argument, data.data, out var error)
                       ?? throw new ReportingException(error);
            }
            return data[argument] is object[,] values
                ? values
                : throw new NotSupportedException($"Property `{argument}` must be two-dimensional object array (object[,]) to serve as chart data!");
        }

        /// <summary>
        /// Series names are the keys, so two series with the same name make Add throw.
        /// </summary>
        private static Dictionary<string, int> GetPresetColours(Chart chart)
        {
            var outcome = new Dictionary<string, int>();
            SeriesCollection series = chart.SeriesCollection();
            for (int i = 1; i <= series.Count; i++)
            {
                Series seriesItem = series[i];
                outcome.Add(seriesItem.Name, seriesItem.Format.Fill.ForeColor.RGB);
            }
            return outcome;
        }

        private static Chart UpdateChartData(this Chart chart, object[,] values)
        {
            // Word raises an error when Workbook is read before the chart data is activated.
            chart.ChartData.Activate();
            var workbook = (Microsoft.Office.Interop.Excel.Workbook)chart.ChartData.Workbook;
            var worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[1];
            Microsoft.Office.Interop.Excel.Range usedRange = worksheet.UsedRange;
            int rows = usedRange.Rows.Count;
            int columns = usedRange.Columns.Count;
            int rowMax = values.GetLength(0);
            int colMax = values.GetLength(1);
            // Rows the old data used beyond the new data are cleared: 10 used rows and 6 new rows
            // clear rows 7:10.
            if (rows > rowMax)
            {
                worksheet.Range[$"{rowMax + 1}:{rows}"].ClearContents();
            }
            // When the old data was wider, the fixed block C:Z is cleared, and the write below
            // puts back the part of it the new data still covers.
            if (columns > colMax)
            {
                worksheet.Range["C:Z"].ClearContents();
            }
            // The whole array goes from A1 to its last row and column; for example, a 6 by 3 array
            // fills A1:C6.
            worksheet.Range["A1", worksheet.Cells[rowMax, colMax]].Value = values;
            Thread.Sleep(500);
            // The first table on the sheet is resized to that same block before the chart is
            // refreshed.
            worksheet.ListObjects[1].Resize(worksheet.Range["A1", worksheet.Cells[rowMax, colMax]]);
            Thread.Sleep(300);
            chart.Refresh();
            return chart;
        }

        private static Chart ApplySeriesColors(this Chart chart, IDictionary<string, int> presetColours = null)
        {
            if (presetColours is null)
                return chart;

            SeriesCollection series = chart.SeriesCollection();
            for (int i = 1; i <= series.Count; i++)
            {
                Series seriesItem = series[i];
                // Series whose names were not captured keep their current colour.
                if (presetColours.TryGetValue(seriesItem.Name, out int color))
                {
                    seriesItem.Format.Fill.ForeColor.RGB = color;
                }
            }
            return chart;
        }
    }
}
