/*
 * Plain data pairing a difficulty with its solution, ordered by sequence.
 */
namespace ECOPES.Record.Programme
{
	public class ProgrammeDifficultyRecord
	{
		public int sequence { get; set; }
		public string? difficulty { get; set; }
		public string? solution { get; set; }
	}
}
