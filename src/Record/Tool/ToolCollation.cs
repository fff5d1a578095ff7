/*
 * Three plain shapes for the tool collection: a category tied to an executive skill, a tool item
 * with a name and link, and a sub-category holding its tool items under an executive skill id.
 */
using ECOPES.Record.Common;

namespace ECOPES.Record.Tool
{
    public class ToolCategoryRecord
    {
        public int id { get; set; }
        public LanguageString? overviewLink { get; set; }
        public string? moreToolLink { get; set; }
        /// <summary>
        /// Alias of id, so a category's id doubles as its executive skill id.
        /// </summary>
        public int executiveSkillId => id;
        public LanguageString? executiveSkillName { get; set; }
    }

    public class ToolItemViewer
    {
        public int id { get; set; }
        public string? abbreviation { get; set; }
        public LanguageString? name { get; set; }
        public LanguageString? link { get; set; }
    }

    public class ToolSubCategoryViewer
    {
        public int id { get; set; }
        public int executiveSkillId { get; set; }
        public LanguageString? name { get; set; }
        public ToolItemViewer[]? toolItems { get; set; }
    }
}
