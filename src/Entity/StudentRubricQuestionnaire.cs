using System;

namespace ECOPES.Entity
{
    /// <summary>
    /// Inialize when read the instruction
    /// </summary>
    public class StudentRubricQuestionnaire
    {
        public bool isInstructionRead { get; set; }
        public int studentId { get; set; }
        public int areaOfConcernId { get; set; }
        public DateTime? submissionTime { get; set; }

        /// <summary>
        /// physical Primary Key
        /// </summary>
        public int id => StudentRubricQuestion.GetId(studentId, areaOfConcernId, 0, 0);
    }
}
