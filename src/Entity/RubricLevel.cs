/*
 * Describes a rubric level by integer id, with a name and a description each in Tc and En forms.
 */
namespace ECOPES.Entity
{
    public class RubricLevel
    {
        /// <summary>
        /// true key
        /// </summary>
        public int id { get; set; }
        public string nameTc { get; set; }
        public string nameEn { get; set; }
        public string descriptionTc { get; set; }
        public string descriptionEn { get; set; }
    }
}
