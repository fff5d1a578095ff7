/*
 * Holds an executive skill rubric entry: integer id, abbreviation, and Tc and En names.
 */
namespace ECOPES.Entity
{
    /// <summary>
    /// Executive Skills
    /// </summary>
    public class RubricExecutiveSkill
    {
        public int id { get; set; }
        public string abbreviation { get; set; }
        public string nameTc { get; set; }
        public string nameEn { get; set; }
    }
}
