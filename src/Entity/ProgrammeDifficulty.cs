using LiteDB;

namespace ECOPES.Entity
{
    /// <summary>
    /// Difficulty and solution of programme evaluation
    /// </summary>
    [Structure(propertyNames: new string[] { "difficulty_aes", "solution_aes" })]
    public class ProgrammeDifficulty
    {
        // Rows use an ObjectId key, and programmeEvaluationId links each difficulty to its
        // evaluation.
        public const int KEY_SEQUENCE_BASE = 2000000;  //minimise the id
        public ObjectId id { get; set; }
        public int programmeEvaluationId { get; set; }
        // Orders the difficulties within a single evaluation.
        public int sequence { get; set; }

        /// <summary>
        /// AES(Difficulty Json)
        /// </summary>
        public byte[] difficulty_aes { get; set; }

        /// <summary>
        /// AES(Solution Json)
        /// </summary>
        public byte[] solution_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
    }
}
