using Word = Microsoft.Office.Interop.Word;

namespace ECOPES.Engine.WordReporting.Utility
{
    public static class RangeOperation
    {
        /// <summary>
        /// Collapses the given range itself to its start rather than a copy.
        /// </summary>
        public static Word.Range Front(this Word.Range range)
        {
            object direction = Word.WdCollapseDirection.wdCollapseStart;
            range.Collapse(ref direction);
            return range;
        }

        /// <summary>
        /// Extends the range to the end of its paragraph and then drops that paragraph's mark,
        /// merging it with the next one.
        /// </summary>
        public static Word.Range ExtendAndDeleteParagraphMark(this Word.Range range)
        {
            // adjust range to be a complete paragraph
            object unit = Word.WdUnits.wdParagraph;
            object extend = Word.WdMovementType.wdExtend;
            range.EndOf(Unit: ref unit, Extend: ref extend);

            // remove last paragraph mark
            object missing = System.Type.Missing;
            range.Characters.Last.Delete(Count: ref missing);
            return range;
        }

        /// <summary>
        /// Count paragraphs are added after the current paragraph boundaries so that the trailing
        /// paragraph is included.
        /// </summary>
        public static Word.Range ExpandToNextParagraph(this Word.Range range, int count = 1)
        {
            // extend range to paragraph boundaries
            object unit = Word.WdUnits.wdParagraph;
            range.Expand(Unit: ref unit);

            // expand one more paragraph for the last paragraph to be deleted
            unit = Word.WdUnits.wdParagraph;
            object moveCount = count;
            range.MoveEnd(ref unit, ref moveCount);
            return range;
        }

        /// <summary>
        /// The default -1 moves the start back one paragraph.
        /// </summary>
        public static Word.Range IncludeLastParagraph(this Word.Range range, int count = -1)
        {
            // include the paragraph whose content is to be generated
            object unit = Word.WdUnits.wdParagraph;
            object moveCount = count;
            range.MoveStart(ref unit, ref moveCount);
            return range;
        }
    }
}
