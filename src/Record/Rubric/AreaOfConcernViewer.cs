/*
 * Value-type view of an area of concern: id, abbreviation, name and situation texts as
 * LanguageString values, and an integer colour.
 */
using ECOPES.Record.Common;

namespace ECOPES.Record.Rubric
{
    public struct AreaOfConcernViewer
    {
        public int id { get; set; }
        public string abbreviation { get; set; }
        public LanguageString name { get; set; }
        public LanguageString situation { get; set; }
        public LanguageString situationSuffix { get; set; }
		public int colour { get; set; }
	}
}
