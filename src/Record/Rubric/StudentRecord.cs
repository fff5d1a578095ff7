/*
 * Student id paired with an optional remark.
 */
namespace ECOPES.Record.Rubric
{
	public class StudentRecord
	{
		public int id { get; set; }
		public string? remark { get; set; }
	}
}
