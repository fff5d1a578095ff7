/*
 * Detail view of one tool category: executive skill id and name, overview link, more-tools link
 * and its sub-category contexts.
 */
using ECOPES.Record.Common;
using ECOPES.Record.Tool;

namespace ECOPES.Record._ViewModel
{
    public class ToolCategoryDetailRecord
    {
        public int executiveSkillId { get; set; }
        public LanguageString? executiveSkillName { get; set; }
        public LanguageString? overviewLink { get; set; }
        public string? moreToolLink { get; set; }
        public ToolSubCategoryContext[]? toolSubCategoryContexts { get; set; }
    }
}
