/*
 * Value-type view of an executive skill: id, abbreviation and LanguageString name.
 */
using ECOPES.Record.Common;

namespace ECOPES.Record.Rubric
{
    public struct ExecutiveSkillViewer
    {
        public int id { get; set; }
        public string abbreviation { get; set; }
        public LanguageString name { get; set; }
    }
}
