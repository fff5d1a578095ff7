namespace ECOPES.Entity
{
    /// <summary>
    /// CoachingSmallGoal and CoachingRewardPlan are separated to two document
    /// </summary>
    [Structure(propertyNames: new string[] { "plan_aes" })]
    public class CoachingPlan
    {
        public const int KEY_SEQUENCE_BASE = 200;
        public int studentId { get; set; }
        public int sessionId { get; set; }
        public int smallGoalId { get; set; }

        /// <summary>
        /// submission of related coaching session
        /// </summary>
        public int participation { get; set; } = int.MaxValue;

        /// <summary>
        /// AES(CoachingPlan Json)
        /// </summary>
        public byte[] plan_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
        // The id is made of three fields and only stays unique while sessionId and smallGoalId are
        // each below 100.
        public int id => GetId(studentId, sessionId, smallGoalId);

        /// <summary>
        /// get true key for CoachingPlan
        /// </summary>
        /// <param name="studentId"></param>
        /// <param name="sessionId"></param>
        /// <param name="smallGoalId"></param>
        /// <returns></returns>
        public static int GetId(int studentId, int sessionId, int smallGoalId)
        {
            // For example, student 12, session 3, small goal 4 gives 120304. Ids overflow int once
            // studentId is above 214747.
            return studentId * 10000 + sessionId * 100 + smallGoalId;
        }
    }
}
