/*
 * Stores a student's rating for one rubric question plus an AES remark, keyed by an id that packs
 * student and question together.
 */
namespace ECOPES.Entity
{
    [Structure(propertyNames: new string[] { "remark_aes" })]
    public class StudentRubricQuestion
    {
        public const int KEY_SEQUENCE_BASE = 10; //minimise the id

        /// <summary>
        /// studentId
        /// </summary>
        public int studentId { get; set; }
        public int areaOfConcernId { get; set; }
        public int executiveSkillId { get; set; }
        public int questionNumber { get; set; }
        public int rating { get; set; }

        public int id => GetId(studentId, areaOfConcernId, executiveSkillId, questionNumber);

        /// <summary>
        /// AES(Remark Json)
        /// </summary>
        public byte[] remark_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }

        // The key is studentId * 10000 plus the question id: student 3, area 2, skill 5, question
        // 1 gives 30000 + 2051 = 32051, and skill and question 0 give 32000.
        public static int GetId(int studentId, int areaOfConcernId, int executiveSkillId, int questionNumber)
        {
            return studentId * 10000 +
             RubricFormattedText.GetQuestionId(areaOfConcernId, executiveSkillId, questionNumber);
        }
    }
}
