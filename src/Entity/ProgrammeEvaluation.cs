using System;

namespace ECOPES.Entity
{
    /// <summary>
    /// Report of main programme evaluation
    /// Note: Supervisor involved is not recorded since it is immutable
    /// </summary>
    [Structure(propertyNames: new string[] { "presentPerson_aes", "feedbackSchool_aes", "feedbackParent_aes", "feedbackStudent_aes", "effectivenessStudent_aes", "effectivenessPersonnel_aes", "effectivenessSystem_aes", "factorSystem_aes", "factorPersonnel_aes", "factorStudent_aes", "factorOther_aes", "futureDirection_aes" })]
    public class ProgrammeEvaluation
    {
        public const int KEY_SEQUENCE_BASE = 1000000; //minimise the id

        /// <summary>
        /// true key
        /// </summary>
        public int schoolYear { get; set; }
        public int sequence { get; set; }
        // The key is made of the year and the sequence, and sequence must stay below 100 to keep
        // ids unique.
        public int id => GetId(schoolYear, sequence);
        // Records are flagged rather than removed, so readers must filter on this flag.
        public bool isDeleted { get; set; }
        public DateTime meetingDate { get; set; }

        /// <summary>
        /// AES(List of personnel involved)
        /// </summary>
        public byte[] presentPerson_aes { get; set; }

        /// <summary>
        /// AES (Feedback from school)
        /// </summary>
        public byte[] feedbackSchool_aes { get; set; }

        /// <summary>
        /// AES (Feedback from parent)
        /// </summary>
        public byte[] feedbackParent_aes { get; set; }

        /// <summary>
        /// AES (Feedback from student)
        /// </summary>
        public byte[] feedbackStudent_aes { get; set; }

        /// <summary>
        /// AES(Effectiveness of element to student)
        /// </summary>
        public byte[] effectivenessStudent_aes { get; set; }

        /// <summary>
        /// AES(Effectiveness of element to personnel)
        /// </summary>
        public byte[] effectivenessPersonnel_aes { get; set; }

        /// <summary>
        /// AES(Effectiveness of element to system)
        /// </summary>
        public byte[] effectivenessSystem_aes { get; set; }

        /// <summary>
        /// AES(Factor to success for system)
        /// </summary>
        public byte[] factorSystem_aes { get; set; }

        /// <summary>
        /// AES(Factor to success for personnel)
        /// </summary>
        public byte[] factorPersonnel_aes { get; set; }

        /// <summary>
        /// AES(Factor to success for student)
        /// </summary>
        public byte[] factorStudent_aes { get; set; }

        /// <summary>
        /// AES(Factor to success for other)
        /// </summary>
        public byte[] factorOther_aes { get; set; }

        /// <summary>
        /// AES(Suggested direction for next programme)
        /// </summary>
        public byte[] futureDirection_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
        public DateTime? submissionTime { get; set; }

        /// <summary>
        /// Get the physical Primary Key of object
        /// </summary>
        /// <param name="schoolYear"></param>
        /// <param name="sequence"></param>
        /// <returns></returns>
        public static int GetId(int schoolYear, int sequence)
        {
            // For example, school year 2023 with sequence 5 gives 202305.
            return schoolYear * 100 + sequence;
        }
    }
}
