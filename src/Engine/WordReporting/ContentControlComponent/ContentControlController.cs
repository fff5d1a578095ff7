/*
 * Fills a Word range from a data source and expands the content controls inside it. The range's
 * own fields are filled first. Then each top-level content control is sent by type and title to
 * the group or repeating-section handlers. Those handlers fill their generated copies by calling
 * back into FillContentAndCreateChilds, so nested controls are handled by recursion. Progress gets
 * one child node for the range fields plus one per top-level control.
 */
using System;
using System.Collections.Generic;
using ECOPES.Engine.WordReporting.Entity;
using ECOPES.Engine.WordReporting.FieldComponent;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace ECOPES.Engine.WordReporting.ContentControlComponent
{
    public static class ContentControlController
    {
        public static void FillContentAndCreateChilds<T>(this Range range, DataSource<T> data, ProgressNode progressNode)
            where T : class, new()
        {
            var contentControls = range.GetTopmostContentControls();
            // With two top-level controls, three child nodes are made: node 0 for the fields
            // filled by Fill, and nodes 1 and 2 for the controls.
            progressNode.InitializeChildren(contentControls.Count + 1, "Content Control #");
            progressNode.childNodes[0].description = "Content Control preceding Range Fields";
            range.Fill(data, progressNode.childNodes[0]);
            for (int i = 0; i < contentControls.Count; ++i)
                contentControls[i].CreateChilds(data, progressNode.childNodes[i + 1]);
            progressNode.SetAsCompleted();
        }

        /// <summary>
        /// Only controls with no parent control are kept; a nested one is reached when its parent's
        /// handler fills its copies through FillContentAndCreateChilds again.
        /// </summary>
        private static List<ContentControl> GetTopmostContentControls(this Range range)
        {
            var outcome = new List<ContentControl>();
            foreach (ContentControl cc in range.ContentControls)
            {
                if (cc.ParentContentControl is null)
                {
                    outcome.Add(cc);
                }
            }
            return outcome;
        }

        private static void CreateChilds<T>(this ContentControl contentControl, DataSource<T> data, ProgressNode progressNode)
            where T : class, new()
        {
            switch (contentControl.Type)
            {
                // The when clause binds only to the repeating-section label. Every Group control
                // takes the conditional path whatever its title, while a repeating section needs a
                // title starting with CONDITIONAL, in any case.
                case WdContentControlType.wdContentControlGroup:
                case WdContentControlType.wdContentControlRepeatingSection
                when contentControl.Title?.StartsWith("CONDITIONAL", StringComparison.OrdinalIgnoreCase) ?? false:
                    contentControl.GenerateConditionalInstance(data, progressNode);
                    break;
                // Untitled repeating sections repeat once per record; any other title is read as a
                // GROUP BY clause.
                case WdContentControlType.wdContentControlRepeatingSection
                when string.IsNullOrWhiteSpace(contentControl.Title):
                    contentControl.GenerateRecordInstances(data, progressNode);
                    break;
                case WdContentControlType.wdContentControlRepeatingSection:
                    contentControl.GenerateGroupInstances(data, progressNode);
                    break;
                default:
                    throw new NotSupportedException("Must use either Repeating Section or Group Content Control.");
            }
        }
    }
}
