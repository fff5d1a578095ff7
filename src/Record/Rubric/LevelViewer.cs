/*
 * Value-type view of a level: id plus LanguageString name and description.
 */
using ECOPES.Record.Common;

namespace ECOPES.Record.Rubric
{
    public struct LevelViewer
    {
        public int id { get; set; }
        public LanguageString name { get; set; }
        public LanguageString description { get; set; }
    }
}
