/*
 * Per-area questionnaire status for one student.
 */
using System;
using ECOPES.Record.Common;

namespace ECOPES.Record.Rubric
{
    public class StudentRubricQuestionnaireRecord
    {
        public int studentId { get; set; }
        public int areaOfConcernId { get; set; }
        public string? abbreviation { get; set; }
        public LanguageString name { get; set; }
        public DateTime? submissionTime { get; set; }

        /// <summary>
        /// Treats both null and DateTime.MinValue as not submitted, so a zero-valued date also
        /// counts as unsubmitted.
        /// </summary>
        public bool hasSubmitted => submissionTime != null && submissionTime != DateTime.MinValue;

        public bool isEmpty { get; set; }
    }
}
