/*
 * Area of concern with its per-skill ratings, submission time, colour and two selection flags.
 */
using ECOPES.Record.Common;
using System;

namespace ECOPES.Record.Rubric
{
	public class StudentQuestionnaireRatingRecord
	{
		public int areaOfConcernId { get; set; }
		public string? areaOfConcernAbbreviation { get; set; }
		public LanguageString name { get; set; }
		public int colour { get; set; }
		public StudentExecutiveSkillRatingRecord[] ratings { get; set; }
		public DateTime? submissionTime { get; set; }
		/// <summary>
		/// Both flags start true on every new instance.
		/// </summary>
		public bool isSelected { get; set; } = true;
		public bool isToSelect { get; set; } = true;

		/// <summary>
		/// Return self
		/// </summary>
		/// <returns></returns>
		public StudentQuestionnaireRatingRecord With(DateTime? submissionTime, StudentExecutiveSkillRatingRecord[] ratings)
		{
			// Overwrites both fields on this instance rather than building a copy, so every holder
			// of the reference sees the new values.
			this.submissionTime = submissionTime;
			this.ratings = ratings;
			return this;
		}
	}
}
