namespace ECOPES.Record.Coaching
{
    public class CoachingPlanRecord
    {
        public int studentId { get; set; }
        public int sessionId { get; set; }
        public int smallGoalId { get; set; }
        /// <summary>
        /// int.MaxValue is the default, meaning participation has not been recorded.
        /// </summary>
        public int participation { get; set; } = int.MaxValue;
        public string? plan { get; set; }
    }
}
