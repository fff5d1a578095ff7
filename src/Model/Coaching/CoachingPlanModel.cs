/*
 * Builds repository commands for coaching plan documents keyed by student, session and small goal,
 * and converts between encrypted plan documents and per-small-goal contexts. Callers load previous
 * and current plans through SupplyData and SupplyCurrentData before RetrieveCurrentAndLast
 * decrypts both and attaches them to contexts by small goal ID. Generate goes the other way,
 * copying IDs from contexts, encrypting each current plan with the given key and storing the
 * result in data. Participation updates target one document through the ID computed from student,
 * session and small goal.
 */
using System.Linq;
using System.Collections.Generic;
using ECOPES.Repository;
using ECOPES.Entity;
using ECOPES.Record;
using ECOPES.Record.Coaching;
using ECOPES.Record._ViewModel;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;

namespace ECOPES.Model.Coaching {

    public class CoachingPlanModel : IBaseModel<CoachingPlan, CoachingPlanModel> {

        /// <summary>
        /// Fields copied or decrypted between plans and records; Generate takes only the first
        /// three, so participation is never written there, while Retrieve passes all four to
        /// DecryptAll.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES = new[] {
            nameof(CoachingPlan.studentId),
            nameof(CoachingPlan.sessionId),
            nameof(CoachingPlan.smallGoalId),
            nameof(CoachingPlan.participation),
        };

        /// <summary>
        /// Offset added to the session ID to form the second half of the Session.studentKeys tuple;
        /// for example student 7, session 3 looks up (7, 203).
        /// </summary>
        private const int KEY_SEQUENCE_BASE = 200;

        public CoachingPlan[] data { get; set; }
        public CoachingPlan[] currentData { get; set; }
        public int lastRegularSessionId { get; private set; }

        public static Command SelectCommand(int studentId, int sessionId) => new Command(
            Manipulations.Find<CoachingPlan>,
            $" $.studentId = {studentId} AND $.sessionId = {sessionId} "
        );

        public static Command SelectLastCommand(int studentId, List<object> allSessions, int currentSessionId) => new Command(
            Manipulations.Find<CoachingPlan>,
            $" $.studentId = {studentId} AND $.sessionId = @0 ",
            GetLatestRegularSessionId(allSessions, currentSessionId)
        );

        /// <summary>
        /// Only participation is set; the filter matches the _id that CoachingPlan.GetId builds
        /// from the three IDs.
        /// </summary>
        public static Command UpdateCommand(
            int studentId, int sessionId, int smallGoalId, int participation
        ) => Command.Create(Manipulations.Update<CoachingPlan>,
            $" SET {{participation: {participation}}}" +
            $" WHERE $._id = {GetId(studentId, sessionId, smallGoalId)} ",
            null, null);

        public static Command[] UpdateCommands(CoachingPlanRecord[] coachingPlanRecords) =>
            coachingPlanRecords.Select(r => UpdateCommand(
                r.studentId, r.sessionId, r.smallGoalId, r.participation)
            ).ToArray();

        public static Command UpsertCommand(params CoachingPlan[] coachingPlans) => Command.Create(
            Manipulations.Upsert<CoachingPlan>, null, coachingPlans
        );

        public static Command DeleteCommand(int studentId, int sessionId) => Command.Create(
            Manipulations.Delete<CoachingPlan>,
            $" $.studentId = {studentId} AND $.sessionId = {sessionId} "
        );

        // For Student Management --> Delete Student
        public static Command DeleteCommand(int studentId) => new Command(
            Manipulations.Delete<CoachingPlan>, $" $.studentId = {studentId} "
        );

        /// <summary>
        /// The filter text ends at IN; its values are left to the fromPrevious callback, which
        /// passes the previous result and studentsSetNumber to
        /// StudentDetailModel.UsePreviousStudents.
        /// </summary>
        public static Command DeleteBulkCommand(int studentsSetNumber) => new Command(
            Manipulations.Delete<CoachingPlan>, " $.studentId IN ",
            option: new Option { fromPrevious = (p, _) => StudentDetailModel.UsePreviousStudents(p, studentsSetNumber) }
        );

        /// <summary>
        /// Max over nullable IDs is null when no earlier regular session exists, and
        /// GetValueOrDefault turns that into 0; with regular sessions 1 and 3, another type at 2,
        /// and current 3, the result is 1.
        /// </summary>
        private static System.Lazy<IEnumerable<object>> GetLatestRegularSessionId(
            List<object> allSessions, int currentSessionId
        ) => new System.Lazy<IEnumerable<object>>(() => new List<object>(1) {
            allSessions.Cast<CoachingSession>()
                .Where(s => s.sessionId < currentSessionId && s.sessionType == SessionType.REGULAR)
                .Max(s => (int?)s.sessionId).GetValueOrDefault()
        });

        private static int GetId(int studentId, int sessionId, int smallGoalId) =>
            CoachingPlan.GetId(studentId, sessionId, smallGoalId);

        /// <summary>
        /// Every context must match the given student and session, else ArgumentException; an empty
        /// array passes and yields an empty data array.
        /// </summary>
        public CoachingPlan[] Generate(
            int studentId, int sessionId,
            CoachingSessionSmallGoalContext[] coachingSessionSmallGoalContext,
            byte[] exactKey
        ) {
            if (coachingSessionSmallGoalContext.Any(o => o.studentId != studentId)) {
                throw new System.ArgumentException(
                    $"All {nameof(coachingSessionSmallGoalContext)} must have the same student ID."
                );
            }
            if (coachingSessionSmallGoalContext.Any(o => o.sessionId != sessionId)) {
                throw new System.ArgumentException(
                    $"All {nameof(coachingSessionSmallGoalContext)} must have the same session ID."
                );
            }

            // Participation is not copied, so new plans keep the default value of CoachingPlan.
            var PROPERTY_NAMES_CURRENT = PROPERTY_NAMES.Take(3).ToArray();
            // The result is stored in data as well as returned; each plan is encrypted from a
            // record holding only the context's currentPlan text.
            return data = (
                from r in coachingSessionSmallGoalContext select (
                    r.CopyPropertiesTo(new CoachingPlan(), PROPERTY_NAMES_CURRENT)
                        .EncryptFrom(new CoachingPlanRecord{ plan = r.currentPlan }, exactKey)
                )
            ).ToArray();
        }

        /// <summary>
        /// Only the student is checked here; each record targets the context's
        /// previousPlanSessionId, not its current session.
        /// </summary>
        public static CoachingPlanRecord[] GenerateUpdate(
            int studentId, CoachingSessionSmallGoalContext[] coachingSessionSmallGoalContext
        ) {
            if (coachingSessionSmallGoalContext.Any(o => o.studentId != studentId)) {
                throw new System.ArgumentException(
                    $"All {nameof(coachingSessionSmallGoalContext)} must have the same student ID."
                );
            }
            
            return coachingSessionSmallGoalContext.Select(c => new CoachingPlanRecord{
                studentId = studentId,
                sessionId = c.previousPlanSessionId,
                smallGoalId = c.smallGoalId,
                participation = c.participationIndex + 1 != int.MaxValue ?
                                c.participationIndex + 1 : 0
            }).ToArray();
        }

        public CoachingSessionSmallGoalContext[] RetrieveCurrentAndLast(
            CoachingSmallGoalRecord[] coachingSmallGoalRecords, int currentSessionId,
            bool hasSubmitted, System.DateTime? lastRegularCoachingDate
        ) {
            // Both SupplyData and SupplyCurrentData must run first; an empty array counts as
            // supplied.
            if (data == null || currentData == null) {
                throw new System.InvalidOperationException(
                    $"Supply {nameof(data)} and current data in `{nameof(CoachingPlanModel)}` first!"
                );
            }

            var previousRecords = Retrieve(data);
            // Current data may be empty.
            var currentRecords = currentData.Length == 0 ? 
                                 new CoachingPlanRecord[0] : Retrieve(currentData);

            if (previousRecords == null || currentRecords == null) {
                return null;
            }

            var coachingSession = new CoachingSessionBrief {
                sessionId = currentSessionId,
                sessionType = SessionType.REGULAR
            };
            var coachingSessionSmallGoalContext = (
                from r in coachingSmallGoalRecords select (
                    new CoachingSessionSmallGoalContext(r, coachingSession) {
                        previousRegularCoachingDate = lastRegularCoachingDate
                    }
                )
            ).ToArray();

            // Updates the flag.
            var total = coachingSessionSmallGoalContext.Length;
            // Marks the final goal in the sequence; an empty record array has none and gives an
            // empty context array.
            if (total > 0) coachingSessionSmallGoalContext[total - 1].isLastInSequence = true;
            
            // IDs must be exactly 1..total in order so that smallGoalId - 1 below is a valid
            // index; IDs 1, 2, 4 throw, and the last-in-sequence flag is already set by then.
            if (!coachingSessionSmallGoalContext.Select(r => r.smallGoalId)
                .SequenceEqual(Enumerable.Range(1, total))) {
                throw new System.ArgumentException("Small Goal IDs must be sequential!");
            }

            // A record whose small goal ID falls outside 1..total throws IndexOutOfRangeException;
            // duplicate IDs overwrite, and the later record wins.
            foreach (var record in previousRecords) {
                var index = record.smallGoalId - 1;
                coachingSessionSmallGoalContext[index].previousCoachingPlanRecord = record;
            }
            foreach (var record in currentRecords) {
                var index = record.smallGoalId - 1;
                coachingSessionSmallGoalContext[index].currentPlan = record.plan;
            }

            return coachingSessionSmallGoalContext;
        }

        /// <summary>
        /// Retrieves a sequence of multiple records of the *same* session of the *same* student.
        /// </summary>
        private CoachingPlanRecord[] Retrieve(CoachingPlan[] coachingPlans) {
            // SingleOrDefault throws InvalidOperationException if the plans span more than one
            // session; an empty array gives 0, which returns an empty result before
            // coachingPlans[0] is read.
            var sessionId = coachingPlans.Select(p => p.sessionId).Distinct().SingleOrDefault();
            if (sessionId == 0) {
                return new CoachingPlanRecord[0];
            }

            // The student comes from the first plan only, relying on all plans sharing one
            // student.
            var key = (coachingPlans[0].studentId, sessionId: KEY_SEQUENCE_BASE + sessionId);
            byte[] exactKey = null;
            // A stored key is replaced by the output of Shorten, so later lookups reuse it; with
            // no stored key, exactKey stays null and is still passed to DecryptAll.
            if (Session.studentKeys.ContainsKey(key)) {
                Session.studentKeys[key].Shorten(out exactKey);
                Session.studentKeys[key] = exactKey;
            }
            
            return coachingPlans.DecryptAll(
                exactKey, new CoachingPlanRecord[0], PROPERTY_NAMES,
                p => p.smallGoalId
            );
        }

        /// <summary>
        /// Writes participation to the plan in the context's previous plan session and returns the
        /// message pair from RepositoryAgent.Run.
        /// </summary>
        public static (string message, string details) UpdatePartially(CoachingSessionSmallGoalContext coachingSessionSmallGoalContext, int participation) {
            var studentId = coachingSessionSmallGoalContext.studentId;
            var sessionId = coachingSessionSmallGoalContext.previousPlanSessionId;
            var smallGoalId = coachingSessionSmallGoalContext.smallGoalId;
            return RepositoryAgent.Run(
                UpdateCommand(studentId, sessionId , smallGoalId, participation));
        }

        public CoachingPlanModel SupplyData(IEnumerable<object> data) {
            // Cast throws InvalidCastException if any item is not a CoachingPlan; returning this
            // allows chaining with SupplyCurrentData.
            this.data = data.Cast<CoachingPlan>().ToArray();
            return this;
        }

        public CoachingPlanModel SupplyCurrentData(IEnumerable<object> data) {
            this.currentData = data.Cast<CoachingPlan>().ToArray();
            return this;
        }

        /// <summary>
        /// Single-item access is not offered by this model and always throws.
        /// </summary>
        CoachingPlan IBaseModel<CoachingPlan, CoachingPlanModel>.datum =>
            throw new System.NotSupportedException();

    }
}
