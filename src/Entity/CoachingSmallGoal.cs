using System;

namespace ECOPES.Entity
{
    /// <summary>
    /// CoachingSmallGoal and CoachingRewardPlan are separated to two document
    /// </summary>
    [Structure(propertyNames: new string[] { "smallGoal_aes" })]
    public class CoachingSmallGoal
    {
        public const int KEY_SEQUENCE = 22;

        public int studentId { get; set; }
        public int smallGoalId { get; set; }

        /// <summary>
        /// AES(SmallGoal Json)
        /// </summary>
        public byte[] smallGoal_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
        public DateTime startDate { get; set; }
        public DateTime? proposedStartDate { get; set; }
        public int createdSessionId { get; set; }
        public Continuity continuity { get; set; }

        /// <summary>
        /// Refers to session of update(update send new CoachingSessionPlan with current SessionId)
        /// </summary>
        public int discontinuedSessionId { get; set; } = int.MaxValue;

        // Session 0 is passed, so small goal ids fall in the sessionId zero slot of the student's
        // key range.
        public int id => CoachingPlan.GetId(studentId, 0, smallGoalId);
    }
}
