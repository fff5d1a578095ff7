using System;

namespace ECOPES.Entity
{
    /// <summary>
    /// Coaching session
    /// </summary>
    [Structure(propertyNames: new string[] { "evaluation_aes", "anticipation_aes", "futurePlan_aes", "remark_aes" })]
    public class CoachingSession
    {
        public const int KEY_SEQUENCE_BASE = 100;  //minimise the coachingEvaluation_ID
        public int studentId { get; set; }
        public int sessionId { get; set; }
        public SessionType sessionType { get; set; }
        public DateTime? sessionDate { get; set; }

        /// <summary>
        /// AES(Evaluation Json)
        /// </summary>
        public byte[] evaluation_aes { get; set; }

        /// <summary>
        /// AES(Anticipation Json)
        /// </summary>
        public byte[] anticipation_aes { get; set; }

        /// <summary>
        /// AES(FuturePlan Json)
        /// </summary>
        public byte[] futurePlan_aes { get; set; }

        /// <summary>
        /// AES(Remark Json)
        /// </summary>
        public byte[] remark_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }

        /// <summary>
        /// Represent tokens earned by student
        /// </summary>
        public int tokenEarned { get; set; }

        /// <summary>
        /// Represent tokens redeemed by student
        /// </summary>
        public int tokenRedeemed { get; set; }
        public DateTime? submissionTime { get; set; }

        /// <summary>
        /// get the True key of session plan
        /// </summary>
        public int id => CoachingPlan.GetId(studentId, sessionId, 0);
    }
}
