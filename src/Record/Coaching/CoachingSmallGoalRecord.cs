/*
 * Plain data for one small goal of a student, with its text, start and proposed start dates, a
 * Continuity value, and the sessions that created and discontinued it.
 */
using ECOPES.Entity;
using System;

namespace ECOPES.Record.Coaching
{
    public class CoachingSmallGoalRecord
    {
        public int studentId { get; set; }
        public int smallGoalId { get; set; }
        public string? smallGoal { get; set; }
        public DateTime startDate { get; set; }
        public DateTime? proposedStartDate { get; set; }
        public Continuity continuity { get; set; }
        public int createdSessionId { get; set; }
        /// <summary>
        /// Starts at int.MaxValue rather than 0, and keeps that value until a discontinuing session
        /// id is assigned.
        /// </summary>
        public int discontinuedSessionId { get; set; } = int.MaxValue;
    }
}
