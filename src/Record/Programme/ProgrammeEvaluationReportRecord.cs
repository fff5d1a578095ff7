/*
 * Flattened report row implementing IReportRecord that joins a programme evaluation, one of its
 * students and one difficulty. Each row carries a student's coaching summary and a difficulty with
 * its solution, next to the evaluation's meeting details and feedback. Dates are DateTimeOffset
 * here, where ProgrammeEvaluationRecord and ProgrammeStudentRecord use DateTime.
 */
using ECOPES.Record.Abstract;
using System;

namespace ECOPES.Record.Programme
{
    public class ProgrammeEvaluationReportRecord : IReportRecord
    {
        // Programme Evaluation Record
        public int sequence {  get; set; }

        // Programme Student Record
        public int studentId { get; set; }

        // Programme Difficulty Record
        public int difficultyId { get; set; }

        // Student
        public string studentName { get; set; }
        public string classCode { get; set; }
        public string classNumber { get; set; }
        public string coachName { get; set; }
        public string? bigGoal { get; set; }
        public string? progress { get; set; }
        public string? followUp { get; set; }
        public DateTimeOffset? dateFirstRegularCoaching { get; set; }
        public DateTimeOffset? dateFinalEvaluation { get; set; }
        public DateTimeOffset? dateGoalAttainment { get; set; }
        /// <summary>
        /// Not nullable, unlike the three dates above, so a row with no value assigned reads 0.
        /// </summary>
        public int goalAttainmentProgress { get; set; }

        // Programme Difficulty
        public string? difficulty { get; set; }
        public string? solution { get; set; }

        /// <summary>
        /// From here on the fields repeat ProgrammeEvaluationRecord's evaluation fields, without
        /// its id and submissionTime; sequence sits at the top of the class instead.
        /// </summary>
        public int schoolYear { get; set; }
        public DateTimeOffset meetingDate { get; set; }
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
        /// <summary>
        /// Not nullable, so a row whose report date is never set holds default(DateTimeOffset).
        /// </summary>
        public DateTimeOffset reportDate { get; set; }
    }
}
