namespace ECOPES.Entity
{
    /// <summary>
    /// CoachingSmallGoal and CoachingRewardPlan are separated to two document
    /// </summary>
    [Structure(propertyNames: new string[] { "rewardPlan_aes" })]
    public class CoachingRewardPlan
    {
        public const int KEY_SEQUENCE = 23;
        public int studentId { get; set; }
        public int sessionId { get; set; }

        /// <summary>
        /// AES(RewardPlan Json)
        /// </summary>
        public byte[] rewardPlan_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
        // Small goal 0 is passed, so this id is the same as CoachingSession.id for the same
        // session, but stored as a different type.
        public int id => CoachingPlan.GetId(studentId, sessionId, 0);
    }
}
