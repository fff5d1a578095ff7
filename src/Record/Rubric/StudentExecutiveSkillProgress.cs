/*
 * Executive skill with a completion flag, where executiveSkillId mirrors id.
 */
using ECOPES.Record.Common;

namespace ECOPES.Record.Rubric
{
    public class StudentExecutiveSkillProgress
    {
        public int id { get; set; }
        public int executiveSkillId => id;
        public string abbreviation { get; set; }
        public LanguageString name { get; set; }
        public bool isCompleted { get; set; }

        /// <summary>
        /// A completed skill uses "{abbreviation}.png" and any other gets a " dim" suffix, e.g.
        /// "X.png" versus "X dim.png".
        /// </summary>
        public string filePath => $"/Asset/Image/Executive Skill/{abbreviation}{(isCompleted ? "" : " dim")}.png";
    }
}
