/*
 * Gathers everything the student profile overview shows from one batched repository run. Six
 * selects run together and each result set is handed to its own model by position, so the command
 * list order must match the indices 0 to 5 used below. The rubric progress, goal-setting state,
 * submitted session types and evaluation scores are then combined with the cached student brief
 * into one StudentProfileRecord.
 */
#nullable enable

using System;
using System.Linq;
using ECOPES.Engine.Encryption;
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Model.Programme;
using ECOPES.Model.Rubric;
using ECOPES.Model.Utility;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Record.Rubric;
using ECOPES.Record.Student;
using ECOPES.Record.Users;
using ECOPES.Repository;

namespace ECOPES.Model.Student
{
    public class StudentProfileModelCollection
    {
        public static StudentProfileRecord? RetrieveOverview(int id, out (string code, string? message) status)
        {
            var repositoryAgent = new RepositoryAgent([
                RubricAreaOfConcernModel.SelectCommand(),
                StudentRubricQuestionModel.EnquireProgressCommand(id),
                StudentRubricQuestionnaireModel.SelectCommand(id),
                CoachingGoalSettingModel.SelectCommand(id),
                CoachingSessionModel.SelectCoreCommand(id),
                CoachingEvaluationModel.SelectCommand(id, int.MaxValue)
            ]);

            // On failure the caller gets the status and no record.
            status = repositoryAgent.Execute(true);
            if (!status.IsSuccess()) return default;

            var areaOfConcernViewers = new RubricAreaOfConcernModel().SupplyData(repositoryAgent.resultSets[0])
                .RetrieveAsViewers();

            // The progress enquiry returns plain integers, read through BasicModel as the set of
            // areas that already have answers.
            var answeredAreaIds = new BasicModel().SupplyData(repositoryAgent.resultSets[1])
                .intValues
                .ToHashSet();

            var studentRubricQuestionnaireRecords = new StudentRubricQuestionnaireModel()
                .SupplyData(repositoryAgent.resultSets[2])
                .RetrieveAsProgress(id, areaOfConcernViewers, answeredAreaIds);

            // A null value means no goal-setting row exists, which is shown as empty, not as
            // unsubmitted.
            bool? hasSubmittedGoalSetting = new CoachingGoalSettingModel()
                .SupplyData(repositoryAgent.resultSets[3])
                .hasSubmitted;

            var coachingSessionModel = new CoachingSessionModel()
                .SupplyData(repositoryAgent.resultSets[4]);

            // The brief session records feed both the final-session lookup and the score retrieval
            // below.
            var sessionRecords = coachingSessionModel.RetrieveRecordsBriefly();

            var submittedSessionTypes = coachingSessionModel.RetrieveSubmittedSessionTypes();

            var coachingSessionSmallGoalContexts = new CoachingEvaluationModel()
                .SupplyData(repositoryAgent.resultSets[5])
                .RetrieveScores(sessionRecords);

            return new StudentProfileRecord()
            {
                studentBrief = Session.studentBriefs[id],
                studentRubricQuestionnaireRecords = studentRubricQuestionnaireRecords!,
                
                isGoalSettingEmpty = hasSubmittedGoalSetting == null,
                isGoalSettingSubmitted = hasSubmittedGoalSetting ?? false,

                isRegularCoachingEmpty = !submittedSessionTypes.Contains(SessionType.REGULAR),

                isInterimEvaluationEmpty = !submittedSessionTypes.Contains(SessionType.INTERIM),
                
                isFinalEvaluationEmpty = !submittedSessionTypes.Contains(SessionType.FINAL),
                isFinalEvaluationSubmitted = submittedSessionTypes.Contains(SessionType.FINAL),
                finalEvaluationSessionId = sessionRecords
                    .SingleOrDefault(r => r.sessionType == SessionType.FINAL)?.sessionId ?? 0,

                bigGoal = coachingSessionSmallGoalContexts
                    .FirstOrDefault(s => s.isBigGoal),

                smallGoals = coachingSessionSmallGoalContexts
                    .Where(s => !s.isBigGoal)
                    .OrderBy(s => s.smallGoalId)
                    .ToArray()
            }; 
        }
    }
}
