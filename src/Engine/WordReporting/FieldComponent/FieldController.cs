/*
 * Fills the unlocked Word fields inside a range with values from a data source, innermost first.
 * Each pass handles only the fields whose code holds no nested field, so filling and unlinking an
 * inner field can turn its parent into a bottom field for the next pass. Passes repeat until no
 * field is left, and a pass that makes no progress stops the loop with an exception. One progress
 * child is created per field, and results are filled in the order fields are handled.
 */
using ECOPES.Engine.WordReporting.Entity;
using ECOPES.Engine.WordReporting.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace ECOPES.Engine.WordReporting.FieldComponent
{
    public static class FieldController
    {
        /// <summary>
        /// Entry point for a range whose fields were unlocked or locked beforehand by
        /// UnlockTopmostFields, so that fields belonging to nested content controls are left alone.
        /// The pass count is not fixed: with three fields where A contains B, the first pass fills
        /// B and the bare C, and the second fills A.
        /// </summary>
        public static void Fill<T>(this Word.Range contentControlRange, DataSource<T> data, ProgressNode progressNode) where T : class, new()
        {
            List<Word.Field> unhandledFields = GetUnhandledFields(contentControlRange);

            int countFields = unhandledFields.Count;
            int remainingFields = countFields;

            progressNode.InitializeChildren(countFields, "Field #");
            while (remainingFields > 0)
            {
                // countFields - remainingFields is the number already handled, which is the index
                // of the next progress child to fill.
                var newRemainingFields = FillBottomFields(unhandledFields, data, progressNode, countFields-remainingFields);

                // avoid infinite loop
                if (newRemainingFields >= remainingFields)
                    throw new InvalidOperationException("Infinite loop!");

                remainingFields = newRemainingFields;
            }

            progressNode.SetAsCompleted();
        }

        /// <summary>
        /// Locked fields are skipped; in this flow they are the ones UnlockTopmostFields found
        /// inside nested content controls.
        /// </summary>
        private static List<Word.Field> GetUnhandledFields(Word.Range contentControlRange)
        {
            var fields = contentControlRange.Fields;
            var unhandledFields = new List<Word.Field>(fields.Count);

            foreach (Word.Field field in fields)
                if (!field.Locked)
                    unhandledFields.Add(field);

            return unhandledFields;
        }

        /// <summary>
        /// A null entry marks a field filled in an earlier pass, so list positions stay fixed and
        /// the "Field #" number in the description stays tied to the field's place in the range.
        /// The return value counts only the fields still waiting on nested fields.
        /// </summary>
        private static int FillBottomFields<T>(List<Word.Field> unhandledFields, DataSource<T> data, ProgressNode progressNode, int completedNodes) where T : class, new()
        {
            int upperLimit = unhandledFields.Count;
            int remainingFields = 0;

            for (int index = 0; index < upperLimit; index++)
            {
                var currentField = unhandledFields[index];
                if (currentField == null) continue;

                if (!currentField.IsBottom())
                {
                    remainingFields++;
                    continue;
                }

                progressNode.childNodes[completedNodes].description = $"Field #{index+1}: {currentField.Code.Text}";
                currentField.FillDataByType(data);
                progressNode.childNodes[completedNodes].SetAsCompleted();
                completedNodes++;

                // Clearing the slot keeps later passes from filling the same field twice.
                unhandledFields[index] = null;
            }

            return remainingFields;
        }

        /// <summary>
        /// Dispatches on Word's field type. MergeSeq writes the record index as text, and any type
        /// not listed is updated by Word and then unlinked so that its current result is kept as
        /// plain text.
        /// </summary>
        private static void FillDataByType<T>(this Word.Field field, DataSource<T> data) where T : class, new()
        {
            switch (field.Type)
            {
                case Word.WdFieldType.wdFieldMergeField:
                    MergeFieldModel.FillInData(field, data);
                    break;
                case Word.WdFieldType.wdFieldMergeRec:
                    MergeRecModel.FillChartSpreadsheet(field, data);
                    break;
                case Word.WdFieldType.wdFieldMergeSeq:
                    field.Result.Text = data.index.ToString();
                    field.Unlink();
                    break;
                case Word.WdFieldType.wdFieldCompare:
                    CompareModel.InformContentControl(field);
                    break;
                case Word.WdFieldType.wdFieldGreetingLine:
                    StyleRefModel.SetStyleForCell(field);
                    break;
                case Word.WdFieldType.wdFieldNextIf:
                    NextIfFieldModel.ChooseContentByIndex(field);
                    break;
                default:
                    field.Update();
                    field.Unlink();
                    break;
            }
        }
    }
}
