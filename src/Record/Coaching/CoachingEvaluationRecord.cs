namespace ECOPES.Record.Coaching
{
    public class CoachingEvaluationRecord
    {
        public int studentId { get; set; }
        public int sessionId { get; set; }
        public int smallGoalId { get; set; }
        /// <summary>
        /// int.MaxValue is the default, meaning no attainment has been recorded yet.
        /// </summary>
        public int attainment { get; set; } = int.MaxValue;
        public string? progress { get; set; }
    }
}
