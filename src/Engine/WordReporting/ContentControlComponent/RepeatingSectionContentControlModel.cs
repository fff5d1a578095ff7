/*
 * Expands repeating-section content controls into one copy per record or one copy per group of
 * records. Both paths copy the section's first item as often as needed and then remove the control
 * wrapper. Each copy is filled through FillContentAndCreateChilds with a DataSource holding that
 * copy's records and its position. Grouping columns and an optional ordering column come from the
 * control title, written as GROUP BY a, b ORDER BY c. An empty source removes the control together
 * with its content.
 */
using ECOPES.Engine.WordReporting.Entity;
using ECOPES.Engine.WordReporting.FieldComponent;
using ECOPES.Engine.WordReporting.Utility;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Enumerable = System.Linq.Enumerable;
using Range = Microsoft.Office.Interop.Word.Range;

namespace ECOPES.Engine.WordReporting.ContentControlComponent
{
    public static class RepeatingSectionContentControlModel
    {
        public static void GenerateRecordInstances<T>(this ContentControl contentControl, DataSource<T> data, ProgressNode progressNode)
            where T : class, new()
        {
            int count = data.data.Count;
            if (count == 0)
            {
                progressNode.SetAsCompleted();
                contentControl.DeleteSelf();
                return;
            }
            // An item title of exactly inline makes the filled copies run together afterwards by
            // removing the paragraph marks between them.
            bool isInline = contentControl.RepeatingSectionItemTitle == "inline";
            var childRanges = contentControl.GenerateChilds(count);
            progressNode.InitializeChildren(count, "Record Instance #");
            for (int i = 0; i < count; ++i)
            {
                Range range = childRanges[i].UnlockTopmostFields();
                // Each copy sees only its own record, at index i, so datum on that source returns
                // that record.
                range.FillContentAndCreateChilds(new DataSource<T>(data.data[i], i), progressNode.childNodes[i]);
            }
            if (isInline)
                DeleteParagraphMarks(childRanges);
            progressNode.SetAsCompleted();
        }

        public static void GenerateGroupInstances<T>(this ContentControl contentControl, DataSource<T> data, ProgressNode progressNode)
            where T : class, new()
        {
            (string[] groupColumns, string orderColumn) = GetGroupingColumns(contentControl.Title);

            // Records are grouped on the array of their values in the group columns, compared by
            // PrimitiveObjectArrayComparer; GroupBy keeps groups in the order their first record
            // appears.
            IEnumerable<IGrouping<object[], T>> instances = Enumerable.GroupBy(data.data,
                r => Enumerable.ToArray(Enumerable.Select(groupColumns, name => r.GetValue(name))),
                PrimitiveObjectArrayComparer.Instance);
            if (orderColumn != null)
            {
                // Groups sort by the order column of their first record. The value is cast to
                // int?, so a boxed value of another type throws InvalidCastException, and null
                // values sort before all numbers.
                instances = instances.OrderBy(g => (int?)Enumerable.First(g).GetValue(orderColumn));
            }
            var instanceArray = Enumerable.ToArray(instances);
            int count = instanceArray.Length;
            if (count == 0)
            {
                contentControl.DeleteSelf();
                progressNode.SetAsCompleted();
                return;
            }
            var childRanges = contentControl.GenerateChilds(count);
            progressNode.InitializeChildren(count, "Group Instance #");
            for (int i = 0; i < count; ++i)
            {
                Range range = childRanges[i].UnlockTopmostFields();
                range.FillContentAndCreateChilds(new DataSource<T>(Enumerable.ToArray(instanceArray[i]), i), progressNode.childNodes[i]);
            }
            progressNode.SetAsCompleted();
        }

        /// <summary>
        /// Returns the end of the control's range, taken as a collapsed position before the control
        /// and its content are deleted.
        /// </summary>
        private static int DeleteSelf(this ContentControl contentControl)
        {
            Range range = contentControl.Range;
            object collapseDirection = WdCollapseDirection.wdCollapseEnd;
            range.Collapse(ref collapseDirection);
            contentControl.Delete(true);
            return range.End;
        }

        /// <summary>
        /// Word's item index 1 must exist and count must be at least 1. Each pass inserts after the
        /// current last item, so order holds: for count 3, items 2 and 3 are added after item 1,
        /// and childRanges holds items 1, 2, 3.
        /// </summary>
        private static Range[] GenerateChilds(this ContentControl contentControl, int count)
        {
            var childRanges = new Range[count];
            childRanges[0] = contentControl.RepeatingSectionItems[1].Range;
            for (int i = 1; i < count; ++i)
                childRanges[i] = contentControl.RepeatingSectionItems[i].InsertItemAfter().Range;
            // At row level each range is widened to its full table row.
            if (contentControl.Level == WdContentControlLevel.wdContentControlLevelRow)
            {
                for (int i = 0; i < count; ++i)
                    childRanges[i].Expand(WdUnits.wdRow);
            }
            // Removing the wrapper but not its content leaves the copies as plain ranges for
            // filling.
            contentControl.Delete(false);
            return childRanges;
        }

        /// <summary>
        /// For each copy longer than one character whose next character is a paragraph mark, that
        /// mark is deleted. After that, the character just before the first copy is deleted too.
        /// </summary>
        private static Range[] DeleteParagraphMarks(Range[] childRanges)
        {
            int count = childRanges.Length;
            for (int i = 0; i < count; ++i)
            {
                Range range = childRanges[i], nextChar;
                if (range.End - range.Start > 1
                    && (nextChar = range.Next(WdUnits.wdCharacter, 1)).Text == "\r")
                {
                    nextChar.Delete();
                }
            }
            Range previousChar = childRanges[0].Previous(WdUnits.wdCharacter, 1);
            previousChar.Delete();
            return childRanges;
        }

        /// <summary>
        /// For example, GROUP BY Region, Year ORDER BY Rank gives the columns Region and Year, and
        /// group 2 captures the ORDER BY part, cut to Rank below. The pattern is case-sensitive, so
        /// the keywords must be upper case, and a title that does not match throws.
        /// </summary>
        private static (string[], string) GetGroupingColumns(string clause)
        {
            var match = Regex.Match(clause, @"^\s*GROUP\s+BY\s+(.+?)(\s+ORDER\s+BY\s+.+)?\s*$");
            if (!match.Success)
                throw new NotSupportedException("Group by Order by clause error!");
            var groupColumns = Enumerable.ToArray(Enumerable.Select(match.Groups[1].Value.Split(','), c => c.Trim()));
            // Substring(8) cuts the text "ORDER BY" after the trim, so one space between ORDER and
            // BY is assumed; the space before the column is trimmed too.
            var orderBy = match.Groups[2].Success ? match.Groups[2].Value.Trim().Substring(8).Trim() : null;
            return (groupColumns, orderBy);
        }
    }
}
