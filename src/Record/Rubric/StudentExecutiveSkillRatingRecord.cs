/*
 * One executive skill's rating, as a double, within an area of concern.
 */
namespace ECOPES.Record.Rubric
{
	public class StudentExecutiveSkillRatingRecord
	{
		public int areaOfConcernId { get; set; }
		public int executiveSkillId { get; set; }
		public double rating { get; set; }
	}
}
