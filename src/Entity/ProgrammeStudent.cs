using LiteDB;
using System;

namespace ECOPES.Entity
{
    /// <summary>
    /// Student involved
    /// </summary>
    [Structure(propertyNames: new string[] { "coachName_aes", "bigGoal_aes", "progress_aes", "followUp_aes" })]
    public class ProgrammeStudent
    {
        public const int KEY_SEQUENCE_BASE = 1000000;  //minimise the id

        /// <summary>
        /// true key
        /// </summary>
        public ObjectId id { get; set; }
        // This matches ProgrammeEvaluation.GetId(schoolYear, sequence).
        public int programmeEvaluationId { get; set; }
        public int studentId { get; set; }
        public byte[] coachName_aes { get; set; }

        /// <summary>
        /// AES(After changes EffectiveSession -> BigGoal Json)
        /// </summary>
        public byte[] bigGoal_aes { get; set; }

        /// <summary>
        /// AES(After changes ProgressPerActionTaken -> Score (0-4))
        /// </summary>
        public byte[] progress_aes { get; set; }

        /// <summary>
        /// AES(Follow up)
        /// </summary>
        public byte[] followUp_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
        public DateTime? dateFirstRegularCoaching { get; set; }
        public DateTime? dateFinalEvaluation { get; set; }
        public DateTime? dateGoalAttainment { get; set; }
        // Kept as a plain int next to the encrypted progress score, so it can be read without
        // decryption.
        public int goalAttainmentProgress { get; set; }
    }
}
