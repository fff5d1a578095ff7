namespace ECOPES.Entity
{
    [Structure(propertyNames: new string[] { "remark_aes" })]
    public class StudentRubric
    {
        // The id is the studentId itself, one row per student.
        public const int KEY_SEQUENCE = 10;

        /// <summary>
        /// studentId
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// AES(Remark Json)
        /// </summary>
        public byte[] remark_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
    }
}
