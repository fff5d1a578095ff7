/*
 * A student's integer rating and optional remark for one numbered question under an area of
 * concern and executive skill.
 */
namespace ECOPES.Record.Rubric
{
	public class StudentQuestionRecord
	{
		public int studentId { get; set; }
		public int areaOfConcernId { get; set; }
		public int executiveSkillId { get; set; }
		public int questionNumber { get; set; }
		public int rating { get; set; }
		public string? remark { get; set; }
	}
}
