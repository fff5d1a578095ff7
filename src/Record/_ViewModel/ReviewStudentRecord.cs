/*
 * A plain data row for one student under review in a programme evaluation: the student's identity,
 * coach, big goal, key dates, and free-text progress and follow-up.
 */
using System;

namespace ECOPES.Record._ViewModel
{
	public class ReviewStudentRecord
	{
		public int programmeEvaluationId { get; set; }
		public int studentId { get; set; }
		public int displaySequence { get; set; }
		
		public string studentName { get; private set; }
		public string classCode { get; private set; }
		public string classNumber { get; private set; }

		public string coachName { get; set; }
		public string bigGoal { get; set; }
		public DateTime? dateFirstRegularCoaching { get; set; }
		public DateTime? dateFinalEvaluation { get; set; }
		public DateTime? dateGoalAttainment { get; set; }
		/// <summary>
		/// Starts at -1 rather than 0, so an unassigned value can be told apart from a real 0.
		/// </summary>
		public int goalAttainmentProgress { get; set; } = -1;

		public string progress { get; set; } = "";
		public string followUp { get; set; } = "";
	}
}
