/*
 * Provides helpers for the field pipeline: marking which fields a range may fill, splitting a
 * field code into its argument and switches, and testing whether a field has nested fields in its
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace ECOPES.Engine.WordReporting.FieldComponent
{
    public static class FieldUtility
    {
        /// <summary>
        /// Order matters: every field is unlocked first, and then the fields inside content
        /// controls are locked again. This leaves only fields outside any nested control unlocked
        /// for FieldController.Fill.
        /// </summary>
        public static Word.Range UnlockTopmostFields(this Word.Range contentControlRange)
        {
            // 1. Unlock all fields
            foreach (Word.Field field in contentControlRange.Fields)
                field.Locked = false;

            // 2. Lock all fields within the content controls
            foreach (Word.ContentControl cc in contentControlRange.ContentControls)
                foreach (Word.Field field in cc.Range.Fields)
                    field.Locked = true;

            return contentControlRange;
        }

        /// <summary>
        /// Strips the field keyword by taking its length from the enum name minus "wdField". For
        /// example, wdFieldMergeField gives 17 - 7 = 10, which skips "MERGEFIELD". Then it splits
        /// on backslashes, so "MERGEFIELD score \b AVERAGE \# 0.0" gives syntax "score" and
        /// switches b→"AVERAGE", #→"0.0". Switch letters are lower-cased, and a letter given twice
        /// makes ToDictionary throw.
        /// </summary>
        public static (string, Dictionary<char, string>) ParseSyntax(this Word.Field field)
        {
            int indexStartWithSyntax = field.Type.ToString().Length - "wdField".Length;
            var splitted = field.Code.Text.Trim().Substring(indexStartWithSyntax).Split('\\');

            var syntax = splitted[0].Trim();
            var switches = splitted.Skip(1).ToDictionary(
                                            keySelector: p => char.ToLower(p[0]),
                                            elementSelector: p => p.Substring(1).Trim());
            return (syntax, switches);
        }

        public static bool IsBottom(this Word.Field field) => field.Code.Fields.Count == 0;
    }
}
