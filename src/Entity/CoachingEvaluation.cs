namespace ECOPES.Entity
{
    /// <summary>
    /// interim collation of coaching plan and coaching evaluation for retrieve
    /// </summary>
    [Structure(propertyNames: new string[] { "progress_aes" })]
    public class CoachingEvaluation
    {
        public const int KEY_SEQUENCE_BASE = 200;

        /// <summary>
        /// attainment of related coaching session by coach 0 – 3 : Not Achieved
        /// 4 – 7 : Partially Achieved
        /// 8 – 10 : Achieved
        /// </summary>
        public int attainment { get; set; } = int.MaxValue;
        public int studentId { get; set; }
        public int sessionId { get; set; }
        public int smallGoalId { get; set; }

        /// <summary>
        /// AES(CoachingEvaluation Json)
        /// </summary>
        public byte[] progress_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
        // The id uses the same key as the matching CoachingPlan, so the two records pair up one to
        // one.
        public int id => CoachingPlan.GetId(studentId, sessionId, smallGoalId);
    }
}
