/*
 * Summary row for a programme evaluation: its id, school year, meeting date, optional submission
 * time and display position.
 */
using System;

namespace ECOPES.Record.Programme
{
    public class ProgrammeEvaluationBrief
    {
		public int id { get; set; }
		public int schoolYear { get; set; }
        public DateTime meetingDate { get; set; }
        public DateTime? submissionTime { get; set; }
        public int displaySequence { get; set; }
    }
}
