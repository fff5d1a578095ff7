/*
 * Full programme evaluation entry for one school year and meeting: who was present, feedback from
 * school, parents and student, effectiveness at student, personnel and system level, factors under
 * system, personnel, student and other, and the future direction. Every text field is a nullable
 * string, and submissionTime stays null until it is assigned.
 */
using System;

namespace ECOPES.Record.Programme
{
    public class ProgrammeEvaluationRecord
    {
        public int id { get; set; }
        public int schoolYear { get; set; }
        public int sequence { get; set; }
        public DateTime meetingDate { get; set; }
        public string? presentPerson { get; set; }
        public string? feedbackSchool { get; set; }
        public string? feedbackParent { get; set; }
        public string? feedbackStudent { get; set; }
        public string? effectivenessStudent { get; set; }
        public string? effectivenessPersonnel { get; set; }
        public string? effectivenessSystem { get; set; }
        public string? factorSystem { get; set; }
        public string? factorPersonnel { get; set; }
        public string? factorStudent { get; set; }
        public string? factorOther { get; set; }
        public string? futureDirection { get; set; }
        public DateTime? submissionTime { get; set; }
    }
}
