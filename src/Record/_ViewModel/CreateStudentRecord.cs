using System;
using System.ComponentModel.DataAnnotations;
using ECOPES.Entity;

namespace ECOPES.Record._ViewModel {
    /// <summary>
    /// The reason this class exists is because [CreateStudentRecord] is referenced by details page which casts itself to [Student], 
    /// thus the record becomes read-only.<br/>
    /// But we still need [for the sake of integrity] to have [ValidationContext.ObjectInstance] the same typing for the properties such as [studentName].<br/>
    /// Hence the type is differentiated for the reason stated above.
    /// </summary>
    public class CreateStudentRecord {
        /// <summary>
        /// The same code E201 covers both a missing name and a length outside 2–40.
        /// </summary>
        [Required(ErrorMessage = "E201")]
        [StringLength(40, MinimumLength = 2, ErrorMessage = "E201")]
        public string studentName { get; set; }
        
        [MaxLength(4, ErrorMessage = "E202")]
        public string classCode { get; set; } = "";

        /// <summary>
        /// Digits only, 1–4 of them. An empty value passes, as RegularExpression skips empty strings.
        /// </summary>
        [RegularExpression("^[0-9]{1,4}$", ErrorMessage = "E203")]
        public string classNumber { get; set; } = "";

        public int id { get; set; }
        public DateTime creationTime { get; set; }

        public int coachId { get; set; }
        public string coachName { get; set; }
    }
}
