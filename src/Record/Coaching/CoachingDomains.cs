/*
 * Plain records that carry coaching session data, goal diagrams, evaluation reports and student
 * lists between queries and views. A few read-only properties derive flags or names from the
 * stored fields, so those results change as soon as the ids or the type are set.
 */
using System;

namespace ECOPES.Record.Coaching
{
    /// <summary>
    /// Session header row used in session lists; its flags are derived from the ids and the type.
    /// </summary>
    public class CoachingSessionBrief
    {
        public int sessionId { get; set; }

        public Entity.SessionType sessionType { get; set; }

        public DateTime? sessionDate { get; set; }

        public int circleSessionId { get; set; }

        public int uneditableSessionId { get; set; }

        /// <summary>
        /// The id doubles as the displayed session number, so id 12 shows as "12".
        /// </summary>
        public string sessionNumber => sessionId.ToString();

        /// <summary>
        /// The circle belongs only to the session whose id equals circleSessionId.
        /// </summary>
        public bool hasCircle => sessionId == circleSessionId;

        /// <summary>
        /// The id must be strictly above uneditableSessionId and the type not FINAL. With
        /// uneditableSessionId 5, session 5 is locked, and session 6 is editable unless it is
        /// FINAL.
        /// </summary>
        public bool isEditAllowed => sessionId > uneditableSessionId && sessionType != Entity.SessionType.FINAL;

        /// <summary>
        /// Uses the same threshold as isEditAllowed but ignores the type, so a FINAL session above
        /// it is future yet not editable.
        /// </summary>
        public bool isFuture => sessionId > uneditableSessionId;
    }


    public class CoachingSessionRecord
    {
        public int studentId { get; set; }

        public int sessionId { get; set; }

        public Entity.SessionType sessionType { get; set; }

        public DateTime? sessionDate { get; set; }

        public string evaluation { get; set; }

        public string anticipation { get; set; }

        public string futurePlan { get; set; }

        public string remark { get; set; }

        public int tokenPrevious { get; set; }

        public int tokenEarned { get; set; }

        public int tokenRedeemed { get; set; }

        public DateTime? submissionTime { get; set; }
    }


    public class CoachingSessionSummaryRecord
    {
        public int studentId { get; set; }

        public DateTime? firstSessionDate { get; set; }

        public DateTime? finalSessionDate { get; set; }

        public int latestSessionId { get; set; }

        public DateTime? latestEvaluationSessionDate { get; set; }

        public int latestAttainment { get; set; }
    }


    public class GoalDiagramRecord : Abstract.IReportRecord
    {
        public int smallGoalId { get; set; }

        public string smallGoal { get; set; }

        public DateTimeOffset startDate { get; set; }

        public string studentName { get; set; }

        public string classCode { get; set; }

        public string classNumber { get; set; }

        public string coachName { get; set; }

        public DateTimeOffset reportDate { get; set; }

        public string bigGoal { get; set; }

        public string rewardPlan { get; set; }

        public int executiveSkillCount { get; set; }

        public int executiveSkillIdOne { get; set; }

        public int executiveSkillIdTwo { get; set; }

        public int executiveSkillIdThree { get; set; }

        public string executiveSkillNameOne { get; set; }

        public string executiveSkillNameTwo { get; set; }

        public string executiveSkillNameThree { get; set; }
    }


    public class EvaluationSessionRecord : CoachingEvaluationRecord, Abstract.IReportRecord
    {
        public string goal { get; set; }

        public DateTimeOffset startDate { get; set; }

        public int createdSessionId { get; set; }

        public object[,] chart { get; set; }

        public bool? isEvaluatedSmallGoal { get; set; }

        /// <summary>
        /// Compares the sessionId from the base record with createdSessionId, so the record is
        /// fresh only in the session that created it.
        /// </summary>
        public bool isFresh => sessionId == createdSessionId;

        public DateTimeOffset? discontinuedDate { get; set; }


        // Header data
        public string studentName { get; set; }

        public string classCode { get; set; }

        public string classNumber { get; set; }

        public string coachName { get; set; }


        public int evaluationSessionNumber { get; set; }

        public DateTimeOffset sessionDate { get; set; }

        public DateTimeOffset periodStartDate { get; set; }

        public DateTimeOffset periodEndDate { get; set; }

        public DateTimeOffset reportDate { get; set; }

        public string futurePlan { get; set; }
    }


    public class StudentListRecord : Abstract.IReportRecord
    {
        public int sequence { get; set; }

        public int studentId { get; set; }

        public string studentName { get; set; }

        public string classCode { get; set; }

        public string classNumber { get; set; }

        public int coachId { get; set; }

        public string coachName { get; set; }

        public int schoolYear { get; set; }

        public DateTimeOffset? firstSessionDate { get; set; }

        public DateTimeOffset? finalSessionDate { get; set; }

        /// <summary>
        /// Both name properties index supervisorNames directly, so an array shorter than two makes
        /// supervisorNameTwo throw.
        /// </summary>
        public string supervisorNameOne => supervisorNames[0];

        public string supervisorNameTwo => supervisorNames[1];

        public string schoolName { get; set; }

        public DateTimeOffset reportDate { get; set; }

        /// <summary>
        /// Only the setter is public, and the default is a two-slot array of nulls that the name
        /// properties above read.
        /// </summary>
        public string[] supervisorNames { private get; set; } = new string[2];
    }
}
