/*
 * One student's coaching summary under a programme evaluation, keyed by programmeEvaluationId and
 * studentId, with coach, big goal, progress, follow-up, three optional milestone dates and an
 * integer attainment progress.
 */
using System;

namespace ECOPES.Record.Programme
{
	public class ProgrammeStudentRecord
	{
		public int programmeEvaluationId { get; set; }
		public int studentId { get; set; }
		public string coachName { get; set; }
		public string? bigGoal { get; set; }
		public string? progress { get; set; }
		public string? followUp { get; set; }
		public DateTime? dateFirstRegularCoaching { get; set; }
		public DateTime? dateFinalEvaluation { get; set; }
		public DateTime? dateGoalAttainment { get; set; }
		public int goalAttainmentProgress { get; set; }
    }
}
