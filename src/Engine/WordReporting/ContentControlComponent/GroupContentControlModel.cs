/*
 * Resolves a conditional content control, whose lock flag decides whether its content stays. A
 * locked control is removed, but its content is kept and filled with the same data. An unlocked
 * one is removed together with its content.
 */
using ECOPES.Engine.WordReporting.Entity;
using ECOPES.Engine.WordReporting.FieldComponent;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using Range = Microsoft.Office.Interop.Word.Range;

namespace ECOPES.Engine.WordReporting.ContentControlComponent
{
    public static class GroupContentControlModel
    {
        private static readonly Dictionary<WdContentControlLevel, int> CURSOR_ADJUSTMENTS =
            new Dictionary<WdContentControlLevel, int>()
            {
                [WdContentControlLevel.wdContentControlLevelParagraph] = 1,
                [WdContentControlLevel.wdContentControlLevelRow] = 2
            };

        public static void GenerateConditionalInstance<T>(this ContentControl contentControl, DataSource<T> data, ProgressNode progressNode)
            where T : class, new()
        {
            bool hadLock = contentControl.LockContentControl;
            // The lock is cleared first, since Word does not delete a content control while
            // LockContentControl is set.
            contentControl.LockContentControl = false;
            Range range = contentControl.Range;
            contentControl.Delete(false);
            if (hadLock)
            {
                range.UnlockTopmostFields().FillContentAndCreateChilds(data, progressNode);
            }
            else
            {
                // Extending the end by one character takes in the character right after the former
                // control's content, so it is deleted with it.
                range.End += 1;
                range.Delete();
            }
            progressNode.SetAsCompleted();
        }
    }
}
