/*
 * Finds the paragraph that follows a range without moving the range itself.
 */
using Word = Microsoft.Office.Interop.Word;

namespace ECOPES.Engine.WordReporting.Utility
{
    public static class Finder
    {
        /// <summary>
        /// Move by one paragraph lands at the start of the next paragraph. Stretching the end to
        /// the story length makes Paragraphs.First that paragraph.
        /// </summary>
        public static Word.Paragraph NextParagraph(this Word.Range range)
        {
            var scopeRange = range.Duplicate;
            object unit = Word.WdUnits.wdParagraph;
            scopeRange.Move(Unit: ref unit);
            scopeRange.End = scopeRange.StoryLength;
            return scopeRange.Paragraphs.First;
        }
    }
}
