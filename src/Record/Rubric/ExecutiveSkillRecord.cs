/*
 * Executive skill entry with a selection flag, whose filePath is built from the abbreviation.
 */
using ECOPES.Record.Common;

namespace ECOPES.Record.Rubric
{
	public class ExecutiveSkillRecord
    {
        public int id { get; set; }
        public string abbreviation { get; set; }
        public LanguageString name { get; set; }
        public bool isSelected { get; set; }
        /// <summary>
        /// Uses the abbreviation as the file name, e.g. "X" gives "/Asset/Image/Executive
        /// Skill/X.png".
        /// </summary>
        public string filePath => "/Asset/Image/Executive Skill/" + abbreviation + ".png";
    }
}
