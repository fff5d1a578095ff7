/*
 * Plain data for one goal-setting entry: a big goal and remark under an area of concern, the
 * linked executive skill ids, the estimated session count and an optional submission time.
 */
using System;

namespace ECOPES.Record.Coaching
{
    public class CoachingGoalSettingRecord
    {
        public int id { get; set; }
        public int areaOfConcernId { get; set; }
        public string? bigGoal { get; set; }
        public string? remark { get; set; }
        public int[] relatedExecutiveSkills { get; set; }
        public int estimatedSessions { get; set; }
        public DateTime? submissionTime { get; set; }
    }
}
