/*
 * One rating option with its number, checked state, level, and per-language arrays of formatted
 * text spans.
 */
using ECOPES.Entity;
using System.Collections.Generic;

namespace ECOPES.Record.Rubric
{
    public class RatingDescription
    {
        public int ratingNumber { get; set; }
        public bool isChecked { get; set; }
        public LevelViewer levelViewer { get; set; }
        public Dictionary<LanguageCode, FormattedTextViewer[]> formattedTextSpans { get; set; }

        /// <summary>
        /// Replaces the level on this instance and returns it for chaining; LevelViewer is a
        /// struct, so the stored level is a copy of the argument.
        /// </summary>
        public RatingDescription WithLevel(LevelViewer levelViewer)
        {
            this.levelViewer = levelViewer;
            return this;
        }
    }
}
