namespace ECOPES.Entity
{
    /// <summary>
    /// The purpose of this materials is to help teachers and
    /// school-based educational psychologists (EPs) better understand individual students
    /// with challenging behaviour who are in need of support to enhance their well–being.
    /// Specifically, the materials aim to help school personnel:
    /// 1. identify areas of concern in consultation with parents/students; and2. select appropriate measures for enhancement of students’ well–being.
    /// </summary>
    public class RubricAreaOfConcern
    {
        /// <summary>
        /// Entity in Rubric resourse is (A,B,..., G) set
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// A letter-style code for the area.
        /// </summary>
        public string abbreviation { get; set; }
        public string nameTc { get; set; }
        public string nameEn { get; set; }
        public string situationTc { get; set; }
        public string situationEn { get; set; }
        public string situationSuffixTc { get; set; }
        public string situationSuffixEn { get; set; }
        /// <summary>
        /// Colour is stored as an int.
        /// </summary>
        public int colour { get; set; }
    }
}
