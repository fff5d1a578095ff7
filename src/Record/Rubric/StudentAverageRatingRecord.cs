/*
 * Report row implementing IReportRecord that holds a student's average ratings for one area of
 * concern in eleven fixed float slots, along with a remark, the student's name, class and number,
 * the coach, and the report date.
 */
using ECOPES.Record.Abstract;
using System;

namespace ECOPES.Record.Rubric
{
	public class StudentAverageRatingRecord : IReportRecord
	{
		public int areaOfConcernId { get; set; }
		public string? areaOfConcernName { get; set; }
		public DateTimeOffset? completionDate { get; set; }

		/// <summary>
		/// True exactly when completionDate holds a value, so a null date marks the area as not yet
		/// completed.
		/// </summary>
		public bool hasCompleted => completionDate != null;
		public float rating1 { get; set; }
		public float rating2 { get; set; }
		public float rating3 { get; set; }
		public float rating4 { get; set; }
		public float rating5 { get; set; }
		public float rating6 { get; set; }
		public float rating7 { get; set; }
		public float rating8 { get; set; }
		public float rating9 { get; set; }
		public float rating10 { get; set; }
		public float rating11 { get; set; }
		public string? remark { get; set; }

		public string? studentName { get; set; }
		public string? classCode { get; set; }
		public string? classNumber { get; set; }
		public string? coachName { get; set; }
		public DateTimeOffset reportDate { get; set; }
	}
}
