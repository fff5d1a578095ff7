using System;

namespace ECOPES.Entity
{
    /// <summary>
    /// Information providence to Teacher and Supervisor
    /// </summary>
    [Structure(propertyNames: new[] { "studentName_aes", "classCode_aes", "classNumber_aes" })]
    public class StudentDetail
    {
        // The key sequence numbers must differ between entity types.
        public const int KEY_SEQUENCE = 1; //minimise the id

        /// <summary>
        /// private key
        /// </summary>
        public int id { get; set; }        //Primary Key
        // This points to the coach user, and the supervisor report joins on it.
        public int coachId { get; set; }       //Foreign Key

        /// <summary>
        /// AES(Student Name String)
        /// </summary>
        public byte[] studentName_aes { get; set; }

        /// <summary>
        /// AES(Student Class Code)
        /// </summary>
        public byte[] classCode_aes { get; set; }

        /// <summary>
        /// AES(Student Class Number)
        /// </summary>
        public byte[] classNumber_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
        public DateTime creationTime { get; set; }
        // School year filters both the year list and the report.
        public int schoolYear { get; set; }

        /// <summary>
        /// Status of the student
        /// </summary>
        public Status status { get; set; }
    }
}
