/*
 * Builds and reads the coaching evaluation rows of one student: commands for the store,
 * per-session score lookups for the coaching screen, chart data, and report records. The instance
 * holds an array of evaluations given through SupplyData or Generate. RetrievePreparation must run
 * before RetrieveCurrent, since it fills the current-session fields and the padded score tables
 * that RetrieveCurrent reads. Transform and the command builders are static and use no instance
 * state. Scores are kept as one sorted list per small goal, keyed by session ID, with -1 where no
 * score exists.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static ECOPES.Record.Session;

namespace ECOPES.Model.Coaching
{
    public class CoachingEvaluationModel : IBaseModel<CoachingEvaluation, CoachingEvaluationModel>
    {
        /// <summary>
        /// Property names passed to DecryptAll when reading scores back into records; each name
        /// must match the CoachingEvaluationRecord member it fills.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES = { "studentId", "sessionId", "smallGoalId", "attainment" };
        /// <summary>
        /// Only these two members are copied from a current-session record onto its context in
        /// RetrieveCurrent.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES_CORE = { "attainment", "progress" };
        /// <summary>
        /// Members copied from each goal context onto its report record in Transform.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES_REPORT = { "studentId", "sessionId", "smallGoalId", "createdSessionId" };

        public CoachingEvaluation[] data { get; set; }
        private CoachingSessionBrief currentCoachingSessionBrief;	//	Must be set in `RetrievePreparation` before invoking `RetrieveCurrent`
        /// <summary>
        /// Reads the brief set by RetrievePreparation, so using it earlier throws a
        /// NullReferenceException.
        /// </summary>
        private int currentSessionId => currentCoachingSessionBrief.sessionId;
        private DateTime? previousRegularCoachingDate;
        private bool hasCurrentSessionSubmitted;
        private ReadOnlyCollection<int> evaluationSessionIds;   // Session IDs of the existing evaluations plus the current Session ID.
        /// <summary>
        /// Maps each small goal ID to its attainments keyed by session ID, padded with -1 for
        /// sessions in evaluationSessionIds that hold no score for that goal.
        /// </summary>
        private Dictionary<int, SortedList<int, int>> progressScores;
        private const int KEY_SEQUENCE_BASE = 200;
        /// <summary>
        /// Uses `&lt;=` so the result holds every evaluation up to and including the given session,
        /// which is what the score history needs.
        /// </summary>
        public static Command SelectCommand(int studentId, int sessionId) => new Command(Manipulations.Find<CoachingEvaluation>, $" $.studentId = {studentId} AND $.sessionId <= {sessionId} ");
        public static Command UpsertCommand(params CoachingEvaluation[] coachingEvaluations) => Command.Create(Manipulations.Upsert<CoachingEvaluation>, null, coachingEvaluations);
        public static Command DeleteCommand(int studentId, int sessionId) => new Command(Manipulations.Delete<CoachingEvaluation>, $" $.studentId = {studentId} AND $.sessionId = {sessionId} ");
        /// <summary>
        /// The filter text is empty here and is supplied from the result set just before this
        /// command's own, through UsePreviousForId.
        /// </summary>
        public static Command EnquiryYearlyCommand() => new Command(Manipulations.Find<CoachingEvaluation>, "", option: new Option { fromPrevious = (r, i) => UsePreviousForId(r, i - 1) });
        public static Command DeleteCommand(int studentId) => new Command(Manipulations.Delete<CoachingEvaluation>, $" $.studentId = {studentId} ");
        public static Command DeleteBulkCommand(int studentsSetNumber) => new Command(Manipulations.Delete<CoachingEvaluation>, " $.studentId IN ", option: new Option { fromPrevious = (p, _) => StudentDetailModel.UsePreviousStudents(p, studentsSetNumber) });
        /// <summary>
        /// Builds an `_id IN [...]` filter that selects, for each summary, the big goal row (small
        /// goal 0) of its latest session. With no summaries it returns " 1 = 0 ", which matches
        /// nothing instead of producing an empty list.
        /// </summary>
        private static string UsePreviousForId(List<object[]> previousResults, int resultSetNumber)
        {
            var ids = previousResults[resultSetNumber].Cast<CoachingSessionSummaryRecord>()
                                                      .Select(s => GetId(s.studentId, s.latestSessionId, smallGoalId: 0))
                                                      .ToHashSet();
            return ids.Count > 0 ? $" $._id IN [{string.Join(", ", ids)}] " : " 1 = 0 ";
        }
        private static int GetId(int studentId, int sessionId, int smallGoalId) => CoachingPlan.GetId(studentId, sessionId, smallGoalId);

        /// <summary>
        /// Must be invoked before RetrieveCurrent method; <paramref name="currentSessionId"/> may be 0, meaning no current session is created yet!
        /// </summary>
        public CoachingEvaluationModel RetrievePreparation(int currentSessionId, SessionType sessionType, bool hasCurrentSessionSubmitted, DateTime? previousRegularCoachingDate)
        {
            this.currentCoachingSessionBrief = new CoachingSessionBrief { sessionId = currentSessionId, sessionType = sessionType };
            this.previousRegularCoachingDate = previousRegularCoachingDate;
            this.hasCurrentSessionSubmitted = hasCurrentSessionSubmitted;
            // Collects the distinct session IDs, with the current one added. When the current ID
            // is 0, 0 still becomes a key in each table.
            var sessionIds = data.Select(p => p.sessionId).ToHashSet();
            sessionIds.Add(currentSessionId);
            this.evaluationSessionIds = new ReadOnlyCollection<int>(sessionIds.ToArray());
            var dataGroupedBySmallGoalId = data.ToLookup(p => p.smallGoalId);
            this.progressScores = new Dictionary<int, SortedList<int, int>>();
            foreach (var scoreGroup in dataGroupedBySmallGoalId)    // Score group is grouped by small goal ID
            {
                int smallGoalId = scoreGroup.Key;
                // Left-joins every session ID with this goal's scores, so each session yields one
                // pair. For example, sessions {4, 7, 9} with a score of 3 only at session 4 give
                // {4:3, 7:-1, 9:-1}. Two rows for one goal and session would give a duplicate key
                // and make ToDictionary throw.
                var paddedScoreGroup =
                    from i in sessionIds
                    join s in scoreGroup on i equals s.sessionId into scores
                    select new { i, scores }
                    into a
                    from s in a.scores.DefaultIfEmpty()
                    select (a.i, s is null ? -1 : s.attainment);
                this.progressScores[smallGoalId] = new SortedList<int, int>(paddedScoreGroup.ToDictionary(s => s.Item1, s => s.Item2));
            }
            return this;
        }
        /// <summary>
        /// Returns one context per goal, indexed by small goal ID, with the big goal prepended as
        /// ID 0. Each context gets the progress from the latest earlier session, then the
        /// attainment and progress of the current session, then its chart scores.
        /// coachingSmallGoalRecords must hold at least one record, because its first element
        /// supplies the student ID.
        /// </summary>
        public List<CoachingSessionSmallGoalContext> RetrieveCurrent(string bigGoal, CoachingSmallGoalRecord[] coachingSmallGoalRecords)
        {
            if (currentCoachingSessionBrief is null || progressScores is null) throw new InvalidOperationException("Invoke `RetrievePreparation` first!");
            // The latest earlier session is the highest session ID other than the current one, or
            // 0 when no such session exists.
            var latestSessionId = data.Where(s => s.sessionId != currentSessionId).Max(p => (int?)p.sessionId) ?? 0;
            var latestResult = latestSessionId > 0 ? Retrieve(latestSessionId) : new CoachingEvaluationRecord[0];
            var currentResult = Retrieve(currentSessionId);
            if (latestResult is null || currentResult is null) return null;
            var results = coachingSmallGoalRecords.Prepend(new CoachingSmallGoalRecord { studentId = coachingSmallGoalRecords[0].studentId, smallGoalId = 0, smallGoal = bigGoal })
                                                                .Select(g => new CoachingSessionSmallGoalContext(g, currentCoachingSessionBrief) { previousRegularCoachingDate = previousRegularCoachingDate }).ToList();
            int count = results.Count;
            results[count - 1].isLastInSequence = true;
            // Later steps index results directly by small goal ID. The IDs must therefore run 0,
            // 1, ..., N in order. An evaluation whose goal ID lies outside that range would throw
            // in the loops below.
            if (!results.Select(r => r.smallGoalId).SequenceEqual(Enumerable.Range(0, count))) throw new ArgumentException("Small Goal IDs must be sequential!");    //  Only for smallGoalId from 0 to N.
            foreach (var roundRecord in latestResult)       //  Supply progress for previous row if any
            {
                int smallGoalId = roundRecord.smallGoalId;
                // Progress from the earlier session is written first, so the current session's
                // copy below overwrites it where one exists.
                results[smallGoalId].progress = roundRecord.progress;
            }
            foreach (var currentRecord in currentResult)
            {
                int smallGoalId = currentRecord.smallGoalId;
                currentRecord.CopyPropertiesTo(results[smallGoalId], PROPERTY_NAMES_CORE);
            }
            foreach (var kvp in progressScores)
            {
                int smallGoalId = kvp.Key;
                results[smallGoalId].chartAttainments = kvp.Value;
            }
            foreach (var result in results)
            {
                // A goal with no score history gets a chart of -1 for every known session, so
                // every context has the same session keys.
                if (result.chartAttainments is null || result.chartAttainments.Count == 0) result.chartAttainments = new SortedList<int, int>(evaluationSessionIds.ToDictionary(id => id, id => -1));
                if (hasCurrentSessionSubmitted && result.continuity == Continuity.NIL) result.continuity = Continuity.CONTINUING;  //  Use continuing for newly added small goals once the session is submitted
            }
            return results.ToList();
        }
        /// <summary>
        /// Decrypts the evaluations of one session into records keyed by small goal ID. It returns
        /// an empty array when that session has no rows.
        /// </summary>
        private CoachingEvaluationRecord[] Retrieve(int sessionId)
        {
            if (data is null) throw new InvalidOperationException("Supply data in `CoachingEvaluationModel` first!");
            var targetData = data.Where(p => p.sessionId == sessionId).ToArray();
            if (targetData.Length == 0) return Array.Empty<CoachingEvaluationRecord>();
            // The key lookup uses the student ID and the session ID offset by KEY_SEQUENCE_BASE.
            // For example, session 12 looks up key 212.
            var keyPair = new System.ValueTuple<int, int>(targetData[0].studentId, KEY_SEQUENCE_BASE + sessionId);
            byte[] exactKey = null;
            // When no key is stored, exactKey stays null and is passed to DecryptAll as it is.
            // When a key is found, the entry is replaced by the output of Shorten.
            if (studentKeys.ContainsKey(keyPair))
            {
                studentKeys[keyPair].Shorten(out exactKey);
                studentKeys[keyPair] = exactKey;
            }
            return targetData.DecryptAll(exactKey, new CoachingEvaluationRecord[0], PROPERTY_NAMES, r => r.smallGoalId);
        }
        /// <summary>
        /// Builds one chart context per small goal from the INTERIM and FINAL sessions only,
        /// padding missing scores with -1 in the same way as RetrievePreparation. This local
        /// progressScores hides the field and leaves it unchanged.
        /// </summary>
        public CoachingSessionSmallGoalContext[] RetrieveScores(CoachingSessionRecord[] allCoachingSessionRecords)
        {
            if (data is null) throw new InvalidOperationException("Supply data in `CoachingEvaluationModel` first!");
            var sessionIds = allCoachingSessionRecords.Where(s => s.sessionType is SessionType.INTERIM or SessionType.FINAL).Select(s => s.sessionId).ToHashSet();
            var dataGroupedBySmallGoalId = data.ToLookup(p => p.smallGoalId);
            var progressScores = new Dictionary<int, SortedList<int, int>>();
            foreach (var scoreGroup in dataGroupedBySmallGoalId)    // Score group is grouped by small goal ID
            {
                int smallGoalId = scoreGroup.Key;
                var paddedScoreGroup =
                    from i in sessionIds
                    join s in scoreGroup on i equals s.sessionId into scores
                    select new { i, scores }
                    into a
                    from s in a.scores.DefaultIfEmpty()
                    select (a.i, s is null ? -1 : s.attainment);
                progressScores[smallGoalId] = new SortedList<int, int>(paddedScoreGroup.ToDictionary(s => s.Item1, s => s.Item2));
            }
            var results = new List<CoachingSessionSmallGoalContext>(progressScores.Count);
            foreach (var kvp in progressScores)
            {
                int smallGoalId = kvp.Key;
                SortedList<int, int> roundScores = kvp.Value;
                CoachingSessionSmallGoalContext result = CoachingSessionSmallGoalContext.GenerateChartData(smallGoalId, roundScores);
                results.Add(result);
            }
            return results.ToArray();
        }
        /// <summary>
        /// Converts goal contexts into evaluation entities encrypted with exactKey. The result also
        /// replaces this instance's data. Every context must carry the given student ID, or an
        /// ArgumentException is thrown before anything is built.
        /// </summary>
        public CoachingEvaluation[] Generate(int studentId, int sessionId, IEnumerable<CoachingSessionSmallGoalContext> coachingSessionSmallGoalContexts, byte[] exactKey)
        {
            if (coachingSessionSmallGoalContexts.Any(o => o.studentId != studentId)) throw new ArgumentException("All coachingSessionSmallGoalContexts must have the same student ID.");
            return data = coachingSessionSmallGoalContexts.Select(r => new CoachingEvaluation
            {
                studentId = studentId,
                sessionId = sessionId,
                smallGoalId = r.smallGoalId,
                attainment = r.attainment != int.MaxValue ? r.attainment : -1     //  Encode discontinued Small Goal as -1
            }.EncryptFrom(r, exactKey)).ToArray();
        }
        /// <summary>
        /// Turns a session context into one report record per goal, with the big goal first, and
        /// fills the fields that are shared across all rows in a second pass.
        /// </summary>
        public static EvaluationSessionRecord[] Transform(CoachingSessionContext coachingSessionContext, string chartTitle, int filterIndex)
        {
            // A filterIndex of 1 selects Chinese and any other value selects English.
            var languageCode = filterIndex == 1 ? LanguageCode.ZH : LanguageCode.EN;
            // chartTitle is expected to hold four ';'-separated parts. For "a;b;c;d", Chinese
            // takes [a, b] and English takes [c, d]. Part 0 is the big goal title and part 1 a
            // format string for a small goal number.
            var chartTitles = chartTitle.Split(';').Skip(languageCode == LanguageCode.ZH ? 0 : 2).Take(2).ToArray();   // Either "Chart title" or "Title for Small Goal #{}"
            BothGoalContext bothGoalContext = coachingSessionContext.bothGoalContext;
            int sessionId = coachingSessionContext.sessionId;
            SessionType sessionType = coachingSessionContext.sessionType;
            // Every goal context, including the big goal, must actually be a
            // CoachingSessionSmallGoalContext, or Cast throws.
            var evaluationSessionRecords = bothGoalContext.smallGoals.Prepend<CoachingSmallGoalContext>(bothGoalContext.bigGoalContext).Cast<CoachingSessionSmallGoalContext>().Select(c =>
            {
                return c.CopyPropertiesTo(new EvaluationSessionRecord
                {
                    goal = c.smallGoal,
                    // A goal added in this session starts at its proposed date, as on submission.
                    startDate = c.proposedStartDate is DateTime date && date != DateTime.MinValue ? date : DateTimeOffset.MinValue,
                    chart = GetChartData(c.smallGoalId, chartTitles, c.chartAttainments),
                    isEvaluatedSmallGoal = c.smallGoalId == 0 ? null : c.isShownInChart,
                    discontinuedDate = GetDiscontinuedDate(c.discontinuedSessionId, sessionId, coachingSessionContext.viewableSessionBriefs),
                    progress = c.progress?.ReplaceLineBreak("\u000B")       //  Replace line breaks with a vertical tab!
                }, PROPERTY_NAMES_REPORT);
            }).ToArray();
            string coachName = GetUserBrief(coachingSessionContext.studentBrief.coachId).name;
            // Counts viewable sessions up to and including this one that are not REGULAR, giving
            // this evaluation's ordinal number.
            int evaluationSessionNumber = coachingSessionContext.viewableSessionBriefs.Count(s => s.sessionId <= sessionId && s.sessionType != SessionType.REGULAR);
            var periodStartDate = GetPeriodStartDate(coachingSessionContext, sessionType);
            // Read once, so every row of the report carries the same timestamp.
            var reportDate = DateTimeOffset.Now;
            foreach (var c in evaluationSessionRecords)
            {
                c.studentName = coachingSessionContext.studentBrief.studentName;
                c.classCode = coachingSessionContext.studentDetailRecord.classCode;
                c.classNumber = coachingSessionContext.studentDetailRecord.classNumber;
                c.coachName = coachName;
                c.evaluationSessionNumber = evaluationSessionNumber;
                c.sessionDate = coachingSessionContext.sessionDate.Value;
                c.periodStartDate = periodStartDate;
                c.periodEndDate = c.sessionDate;
                c.reportDate = reportDate;
                if (sessionType == SessionType.FINAL) c.futurePlan = coachingSessionContext.futurePlan;
            }
            return evaluationSessionRecords;
        }
        /// <summary>
        /// Joins evaluations with the summaries by student ID in parallel and returns each summary
        /// with latestAttainment set from the matching evaluation. A student with several
        /// evaluations yields several results, and PLINQ does not keep the input order.
        /// </summary>
        public CoachingSessionSummaryRecord[] RetrieveYearly(IEnumerable<object> coachingSessionSummarys)
        {
            if (data is null) throw new InvalidOperationException("Supply data in `CoachingEvaluationModel` first!");
            if (coachingSessionSummarys is null) throw new ArgumentException("`coachingSessionSummarys` must not be null!");
            return data.AsParallel()
                              .Join(
                                  coachingSessionSummarys.Cast<CoachingSessionSummaryRecord>().AsParallel(),
                                  p => p.studentId,
                                  s => s.studentId,
                                  (p, s) => s.With(_s => { _s.latestAttainment = p.attainment; })
                              ).ToArray();
        }
        /// <summary>
        /// A session ID greater than the current one returns MaxValue. The current one returns
        /// null. A past one looks up the date of the brief at position ID - 1, so session IDs are
        /// taken to match their position in viewableSessionBriefs.
        /// </summary>
        private static DateTimeOffset? GetDiscontinuedDate(int discontinuedSessionId, int sessionId, CoachingSessionBrief[] viewableSessionBriefs)
        {
            if (discontinuedSessionId > sessionId) return DateTimeOffset.MaxValue;      //  Future discontinuation
            if (discontinuedSessionId == sessionId) return null;    //  Current discontinuation
            return viewableSessionBriefs[discontinuedSessionId - 1].sessionDate.Value;  //   Past discontinuation
        }
        /// <summary>
        /// Builds a two-column table: a header row, then one row per session in ascending session
        /// ID. Each row holds a quoted ordinal label and a score, with null for -1. For example,
        /// {3:-1, 5:2} gives rows ("'1", null) and ("'2", 2). With no scores it returns the header
        /// plus one labelled row that has no score.
        /// </summary>
        private static object[,] GetChartData(int smallGoalId, string[] chartTitles, SortedList<int, int> progressScores)
        {
            int count = progressScores?.Count ?? 0;
            object[,] chart = count > 0 ? new object[count + 1, 2] : new object[2, 2];
            chart[0, 0] = "Progress";
            chart[0, 1] = smallGoalId == 0 ? chartTitles[0] : string.Format(chartTitles[1], smallGoalId);
            if (count == 0)
            {
                chart[1, 0] = "'1";
                return chart;
            }
            for (int i = 1; i < count + 1; i++)
            {
                chart[i, 0] = $"'{i}";
                int progressScore = progressScores.Values[i - 1];
                chart[i, 1] = progressScore == -1 ? null : progressScore;
            }
            return chart;
        }
        /// <summary>
        /// A FINAL report covers the whole period from the first session. Other reports start at
        /// the last interim evaluation, or at the first session when no interim exists yet.
        /// </summary>
        private static DateTimeOffset GetPeriodStartDate(CoachingSessionContext coachingSessionContext, SessionType sessionType)
        {
            return sessionType == SessionType.FINAL ? coachingSessionContext.firstSessionDate.Value :
                         (coachingSessionContext.lastInterimEvaluationDate ?? coachingSessionContext.firstSessionDate.Value);
        }

        public CoachingEvaluationModel SupplyData(IEnumerable<object> data)
        {
            this.data = data.Cast<CoachingEvaluation>().ToArray();
            return this;
        }

        /// <summary>
        /// This model works only on the data array, so reading a single datum throws
        /// NotSupportedException.
        /// </summary>
        CoachingEvaluation IBaseModel<CoachingEvaluation, CoachingEvaluationModel>.datum => throw new NotSupportedException();
    }
}
