/*
 * Aggregate for one student: the brief, per-area questionnaire records, empty and submitted flags
 * for the goal-setting, coaching and evaluation stages, the final evaluation session id, and big
 * and small goal contexts.
 */
using ECOPES.Record.Rubric;
using ECOPES.Record.Student;
using System.Linq;

namespace ECOPES.Record._ViewModel
{
    public class StudentProfileRecord
    {
        public StudentBrief studentBrief { get; set; }
        public StudentRubricQuestionnaireRecord[]? studentRubricQuestionnaireRecords { get; set; }
        public bool isGoalSettingEmpty { get; set; }
        public bool isGoalSettingSubmitted { get; set; }
        public bool isRegularCoachingEmpty { get; set; }
        public bool isInterimEvaluationEmpty { get; set; }
        public bool isFinalEvaluationEmpty { get; set; }
        public bool isFinalEvaluationSubmitted { get; set; }
        public int finalEvaluationSessionId { get; set; }
        public CoachingSessionSmallGoalContext? bigGoal { get; set; }
        public CoachingSessionSmallGoalContext[]? smallGoals { get; set; }
        /// <summary>
        /// True only when the array is non-null and at least one record has hasSubmitted; a null
        /// array makes the lifted comparison null &gt; 0, which is false.
        /// </summary>
        public bool isNeedsAssessmentResultAllowExport => 
            studentRubricQuestionnaireRecords?.Count(r => r.hasSubmitted) > 0;
    }
}
