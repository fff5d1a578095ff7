using System;

namespace ECOPES.Entity
{
    /// <summary>
    /// BigGoal of each individual student
    /// </summary>
    [Structure(propertyNames: new string[] { "bigGoal_aes", "remark_aes" })]
    public class CoachingGoalSetting
    {
        // The key sequence numbers must differ between entity types, for example 21, 22 and 23 for
        // the goal setting, small goal and reward plan.
        public const int KEY_SEQUENCE = 21;  //minimise the id

        /// <summary>
        /// true key
        /// </summary>
        public int id { get; set; }
        public int areaOfConcernId { get; set; }

        /// <summary>
        /// AES(BigGoal Json)
        /// </summary>
        public byte[] bigGoal_aes { get; set; }

        /// <summary>
        /// AES(Remark Json)
        /// </summary>
        public byte[] remark_aes { get; set; }

        /// <summary>
        /// Initial Vector(IV) of AES encryption used
        /// </summary>
        public byte[] aesInitialVector { get; set; }
        // Holds executive skill ids.
        public int[] relatedExecutiveSkills { get; set; }

        /// <summary>
        /// Estimated Coaching Sessions
        /// </summary>
        public int estimatedSessions { get; set; }

        /// <summary>
        /// submission date of metadata
        /// </summary>
        public DateTime? submissionTime { get; set; }
    }
}
