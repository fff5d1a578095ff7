/*
 * Holds one student's coaching sessions, sorted so that sessionId n sits at index n - 1, and
 * builds the repository commands that read and change them. SupplyData must run before most
 * instance methods. SupplyExtraData then picks a current session, which datum,
 * GetPreviousSessionDate, GetNextEvaluationSession and RetrieveCurrent depend on. RetrieveBrief
 * must run before RetrieveLatestSessionBrief. Several commands carry fromPrevious callbacks that
 * read an earlier result set in the same batch, either to throw a DataIntegrityException or to
 * supply the rest of the query text. AutoUpsert chains RetrieveFuture, a select, a guarded delete
 * and an upsert to rewrite a student's unsubmitted timeline.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ECOPES.Entity;
using ECOPES.Record;
using ECOPES.Record.Coaching;
using ECOPES.Record._ViewModel;
using ECOPES.Repository;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;

namespace ECOPES.Model.Coaching
{
    public class CoachingSessionModel : IBaseModel<CoachingSession, CoachingSessionModel>
    {
        /// <summary>
        /// -1 means RetrieveBrief has not run, and RetrieveLatestSessionBrief throws in that state;
        /// 0 means no session has been submitted.
        /// </summary>
        public int latestSubmittedId { get; private set; } = -1;
        /// <summary>
        /// After SupplyData the sessionIds are exactly 1..Length in order, so methods index this
        /// array by sessionId - 1.
        /// </summary>
        public CoachingSession[] data { get; set; }

        /// <summary>
        /// The 1-based sessionId set by SupplyExtraData; it stays 0 until then.
        /// </summary>
        private int currentId;
        /// <summary>
        /// UpdateCommand accepts only these names because propertyName goes straight into the query
        /// text; Generate copies the first six of them, which leaves out submissionTime.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES =
            { "studentId", "sessionId", "sessionType", "sessionDate",
                "tokenEarned", "tokenRedeemed", "submissionTime" };
        private static readonly string[] PROPERTY_NAMES_BRIEF =
            { "sessionId", "sessionType", "sessionDate" };
        public static string[] PROPERTY_NAMES_CONTEXT { get; } =
            { "sessionId", "sessionType", "sessionDate", "submissionTime",
                "tokenPrevious", "tokenEarned", "tokenRedeemed" };
        public static string[] PROPERTY_NAMES_TEXTS { get; } =
            { "evaluation", "anticipation", "futurePlan", "remark" };

        /// <summary>
        /// Needs currentId to be set; while it is 0 the index is -1 and the access throws.
        /// </summary>
        public CoachingSession datum => data[currentId - 1];
        /// <summary>
        /// This is null when data is null or empty; otherwise, because data is sorted, it is
        /// session 1's date.
        /// </summary>
        public DateTime? firstSessionDate => data?.FirstOrDefault()?.sessionDate;
        /// <summary>
        /// Added to sessionId to form the Session.studentKeys key in RetrieveCurrent; for example,
        /// session 3 of a student uses (studentId, 103).
        /// </summary>
        const int KEY_SEQUENCE_BASE = 100;

        public static Command SelectCoreCommand(int studentId,
            List<object> resultSessions = null)
        {
            // Reads only the core columns and leaves out the text fields; rows are collected into
            // resultSessions when a list is given.
            return new Command(Manipulations.SQL<CoachingSession>,
                $"SELECT $.sessionId, $.sessionType, $.sessionDate, $.tokenEarned, $.tokenRedeemed, $.submissionTime FROM {nameof(CoachingSession)} WHERE $.studentId = {studentId};",
                option: new Option { result = resultSessions });
        }

        public static Command SelectDetailCommand(int studentId, int sessionId)
        {
            return new Command(Manipulations.Find<CoachingSession>,
                " $._id = " + GetId(studentId, sessionId) + " ");
        }

        /// <summary>
        /// Writes the array as given, with no timestamp and no check against earlier results.
        /// </summary>
        public static Command UpsertCommand(CoachingSession[] coachingSessions)
        {
            return Command.Create(Manipulations.Upsert<CoachingSession>, null, coachingSessions);
        }

        public static Command UpsertCommand(CoachingSession coachingSession)
        {
            // The Lazy means the stamped session array is built only when the payload is read, not
            // when the command is created. The callback compares the new session with the result
            // set one position before this command's index, so a lookup of this same session must
            // come first.
            return new Command(Manipulations.Upsert<CoachingSession>, null,
                new Lazy<IEnumerable<object>>(() => new CoachingSession[] {
                    coachingSession.With(s => s.submissionTime = DateTime.Now)
                }),
                option: new Option
                {
                    fromPrevious = (r, i) => VerifySessionType(coachingSession, r, i - 1)
                });
        }

        public static Command DeleteCommand(int studentId,
            CoachingSession[] futureCoachingSessions, bool skipCurrent = false)
        {
            // The delete removes sessions beyond the last future one. For example, future ids 4..6
            // delete id 7 and up. An empty array gives int.MaxValue, which matches no row.
            var boundedSessionId = futureCoachingSessions.Max(s => (int?)s.sessionId) ?? int.MaxValue;

            return new Command(Manipulations.Delete<CoachingSession>,
                $" $.studentId = {studentId} AND $.sessionId > {boundedSessionId} ",
                option: new Option
                {
                    fromPrevious = (r, i) => Verify(
                        futureCoachingSessions, r, i - 1, skipCurrent)
                });
        }

        public static Command UpdateCommand(int studentId, int sessionId,
            string propertyName, object newValue)
        {
            if (Array.IndexOf(PROPERTY_NAMES, propertyName) == -1)
            {
                throw new ArgumentException("Invalid `propertyName`!");
            }

            // Triple braces in the interpolated string produce literal braces; for example "SET
            // {tokenEarned: @0} WHERE $._id = ...", with newValue bound to @0.
            return Command.Create(Manipulations.Update<CoachingSession>,
                $" SET {{{propertyName}: @0}} WHERE $._id = {GetId(studentId, sessionId)} ",
                newValue);
        }

        public static Command UpdateTextCommand(CoachingSession coachingSession)
        {
            // @0 binds the record id and @1 to @5 bind the encrypted fields and the vector, in the
            // order of the array below.
            return Command.Create(Manipulations.Update<CoachingSession>,
                " SET {evaluation_aes: @1, anticipation_aes: @2, futurePlan_aes: @3, " +
                "remark_aes: @4, aesInitialVector: @5} WHERE $._id = @0 ",
                new object[] { coachingSession.id,
                coachingSession.evaluation_aes, coachingSession.anticipation_aes, coachingSession.futurePlan_aes,
                coachingSession.remark_aes, coachingSession.aesInitialVector });
        }

        public static Command EnquiryYearlyEndpointsCommand(bool isWholly = false)
        {
            // The first date is that of submitted session 1, and the final date is that of a
            // submitted FINAL session. Without isWholly the text ends at "WHERE ", and
            // UsePreviousStudents completes it from the result set two positions earlier.
            return new Command(Manipulations.SQL<CoachingSessionSummaryRecord>,
                "SELECT @key AS studentId, " +
                    "First(MAP(Filter(* => @.sessionId = 1 AND @.submissionTime != null) => @.sessionDate)) AS firstSessionDate, " +
                    "First(MAP(Filter(* => @.sessionType = 'FINAL' AND @.submissionTime != null) => @.sessionDate)) AS finalSessionDate " +
                $"FROM {nameof(CoachingSession)} " + (isWholly ? "GROUP BY $.studentId;" : "WHERE "),
                option: isWholly ? null : new Option
                {
                    fromPrevious = (r, i) => UsePreviousStudents(r, i - 2)
                });
        }

        public static Command EnquiryYearlyEvaluationCommand()
        {
            // The latest submitted INTERIM or FINAL session per student; the text ends at "AND "
            // and is completed from the result set three positions earlier.
            return new Command(Manipulations.SQL<CoachingSessionSummaryRecord>,
                "SELECT @key AS studentId, Max(*.sessionId) AS latestSessionId, Max(*.sessionDate) AS latestEvaluationSessionDate " +
                $"FROM {nameof(CoachingSession)} WHERE $.submissionTime != null AND ($.sessionType = 'INTERIM' OR $.sessionType = 'FINAL') AND ",
                option: new Option
                {
                    fromPrevious = (r, i) => UsePreviousStudents(r, i - 3)
                });
        }
        
        public static Command DeleteCommand(int studentId)
        {
            return new Command(Manipulations.Delete<CoachingSession>,
                $" $.studentId = {studentId} ");
        }

        public static Command DeleteBulkCommand(int studentsSetNumber)
        {
            // Unlike the other callbacks, studentsSetNumber is used as a fixed result-set index,
            // not as an offset from this command's index.
            var option = new Option
            {
                fromPrevious = (p, _) => StudentDetailModel.UsePreviousStudents(p, studentsSetNumber)
            };
            
            return new Command(Manipulations.Delete<CoachingSession>,
                " $.studentId IN ", option: option);
        }

        /// <summary>
        /// The rows in the result set are the sessions already stored. No submitted session may
        /// have an id at or after the first future id. Every unsubmitted session must lie in the
        /// future range, except, when skipCurrent is set, the one just before it. With nextId 5 and
        /// skipCurrent, an unsubmitted session 4 passes, an unsubmitted session 3 throws, and a
        /// submitted session 5 throws.
        /// </summary>
        static string Verify(CoachingSession[] futureCoachingSessions, List<object[]> resultSets,
            int setNumber, bool skipCurrent)
        {
            // RetrieveFuture always returns at least the FINAL session, so this case arises only
            // for other callers.
            if (futureCoachingSessions.Length == 0)
            {
                throw new DataIntegrityException("Final session (unsubmitted) must exist!");
            }

            var nextId = futureCoachingSessions[0].sessionId;
            var notDeleteRecords = resultSets[setNumber].Cast<CoachingSession>();

            if (notDeleteRecords.Any(s => (s.submissionTime != null) && s.sessionId >= nextId))
            {
                throw new DataIntegrityException("Previous sessions cannot be modified!");
            }
            if (notDeleteRecords.Any(s => (s.submissionTime == null)
                && s.sessionId < nextId - (skipCurrent ? 1 : 0)))
            {
                throw new DataIntegrityException("All future sessions must be included!");
            }

            return string.Empty;
        }

        static string VerifySessionType(CoachingSession coachingSession, List<object[]> resultSets,
            int setNumber)
        {
            // SingleOrDefault throws if the set holds more than one session; a missing session
            // leaves the compared type null.
            var prevCoachingSession = resultSets[setNumber].Cast<CoachingSession>().SingleOrDefault();
            if (coachingSession.sessionType != prevCoachingSession?.sessionType)
            {
                throw new DataIntegrityException("The session type cannot be modified!");
            }

            return string.Empty;
        }

        static string UsePreviousStudents(List<object[]> previousResults, int resultSetNumber)
        {
            // The HashSet drops duplicate ids; ids {3, 7} give " $.studentId IN [3, 7] GROUP BY
            // $.studentId;".
            var studentIds = previousResults[resultSetNumber].Cast<StudentDetail>()
                .Select(s => s.id).ToHashSet();

            // With no students, "1 = 0" matches nothing while the grouped query stays complete.
            const string KEY_SUFFIX_NONE = " 1 = 0 GROUP BY $.studentId;";
            const string KEY_SUFFIX_ANY = " $.studentId IN [";
            
            return ((studentIds.Count == 0) ? KEY_SUFFIX_NONE
                : KEY_SUFFIX_ANY + string.Join(", ", studentIds) + "] GROUP BY $.studentId;");
        }

        static int GetId(int studentId, int sessionId)
        {
            // The id shares CoachingPlan's scheme, with 0 as the third part, so a find by _id hits
            // exactly one session.
            return CoachingPlan.GetId(studentId, sessionId, 0);
        }

        public CoachingSession[] RetrieveFuture(int studentId, CoachingTimelineContext context)
        {
            if ((context == null) || (context.allCoachingSessionBriefs == null))
            {
                throw new ArgumentNullException($"`{nameof(context.allCoachingSessionBriefs)}` must not be null!");
            }
            var totalCoachingSessionBriefs = context.allCoachingSessionBriefs;
            var total = totalCoachingSessionBriefs.Length;
            // The briefs must be numbered 1..n in order, so ids [1, 2, 4] or [2, 1, 3] are
            // rejected.
            if (!totalCoachingSessionBriefs.Select(b => b.sessionId)
                .SequenceEqual(Enumerable.Range(1, total)))
            {
                throw new InvalidOperationException(
                    $"`{nameof(context.allCoachingSessionBriefs)}` must be in sequence!");
            }
            var finalCoachingSessionBrief = totalCoachingSessionBriefs[total - 1];
            if ((finalCoachingSessionBrief.sessionType != SessionType.FINAL)
                || (!finalCoachingSessionBrief.isFuture))
            {
                throw new InvalidOperationException("The final session must be FINAL and unsubmitted!");
            }

            // The last brief is known to be a future session, so the result is never empty, which
            // Verify requires.
            return totalCoachingSessionBriefs.Where(b => b.isFuture)
                .Select(b => b.CopyPropertiesTo(
                    new CoachingSession { studentId = studentId }, PROPERTY_NAMES_BRIEF))
                .ToArray();
        }

        public CoachingSession Generate(
            CoachingSessionContext coachingSessionContext, byte[] exactKey)
        {
            // The first six names leave out submissionTime, so a generated session counts as
            // unsubmitted.
            var propertyNames = PROPERTY_NAMES.Take(6).ToArray();
            var coachingSession = coachingSessionContext.CopyPropertiesTo(
                new CoachingSession(), propertyNames).EncryptFrom(
                coachingSessionContext, exactKey);
            // Replaces any supplied data with just this session.
            data = new CoachingSession[] { coachingSession };
            return coachingSession;
        }

        public HashSet<SessionType> RetrieveSubmittedSessionTypes()
        {
            return data.Where(s => s.submissionTime != null).Select(s => s.sessionType).ToHashSet();
        }

        public CoachingSessionBrief GetNextSessionByType(SessionType? sessionType)
        {
            if (data == null)
            {
                throw new InvalidOperationException(
                    $"Supply data in `{nameof(CoachingSessionModel)}` first!");
            }

            // Because ids run 1..Length, Length is also the last sessionId, which is the FINAL one
            // in a valid timeline.
            var latestSessionId = data.Length;
            if (latestSessionId < 2)
            {
                return null;
            }

            if (sessionType == SessionType.FINAL)
            {
                // FINAL is offered only once the second-to-last session has been submitted; for 10
                // sessions with session 9 submitted, this returns {10, FINAL}.
                return (data[latestSessionId - 2].submissionTime == null) ? null :
                    new CoachingSessionBrief { sessionId = latestSessionId, sessionType = SessionType.FINAL };
            }

            if (sessionType == SessionType.INTERIM)
            {
                // The placeholder REGULAR session makes a fully submitted timeline fall through to
                // the latest submitted INTERIM session.
                var firstUnsubmittedSession = data.FirstOrDefault(s => s.submissionTime == null)
                    ?? new CoachingSession { sessionType = SessionType.REGULAR };

                if (firstUnsubmittedSession.sessionType == SessionType.INTERIM)
                {
                    return new CoachingSessionBrief
                    {
                        sessionId = firstUnsubmittedSession.sessionId, sessionType = SessionType.INTERIM
                    };
                }

                var latestInterimSession = data.LastOrDefault(
                    s => (s.sessionType == SessionType.INTERIM) && (s.submissionTime != null));
                
                return (latestInterimSession is null) ? null : new CoachingSessionBrief
                {
                    sessionId = latestInterimSession.sessionId, sessionType = SessionType.INTERIM
                };
            }

            // For any other type, including null, this picks the first unsubmitted session, or the
            // last session when all have been submitted, and reports that session's own type.
            var firstUnsubmittedSessionHolder = data.FirstOrDefault(s => s.submissionTime == null)
                    ?? data[latestSessionId - 1];
            return new CoachingSessionBrief
            {
                sessionId = firstUnsubmittedSessionHolder.sessionId,
                sessionType = firstUnsubmittedSessionHolder.sessionType
            };
        }

        public CoachingSessionBrief[] RetrieveBrief()
        {
            if (data == null)
            {
                throw new InvalidOperationException(
                    $"Supply data in `{nameof(CoachingSessionModel)}` first!");
            }
            // This side effect lets RetrieveLatestSessionBrief run later; data is sorted, so the
            // last submitted session has the highest submitted id.
            latestSubmittedId = data.Where(s => s.submissionTime != null).LastOrDefault()?.sessionId ?? 0;
            // With currentId 4, circle is 3 and uneditable is 4; with no current session and
            // sessions 1 to 2 submitted, both are 2. Every brief carries the same pair.
            var circleSessionId = (currentId > 0) ? (currentId - 1) : latestSubmittedId;
            var uneditableSessionId = (currentId > 0) ? currentId : latestSubmittedId;

            return data.Select(s => s.CopyPropertiesTo(
                new CoachingSessionBrief { circleSessionId = circleSessionId,
                    uneditableSessionId = uneditableSessionId },
                PROPERTY_NAMES_BRIEF)).ToArray();
        }

        public CoachingSessionRecord[] RetrieveRecordsBriefly()
        {
            if (data == null)
            {
                throw new InvalidOperationException(
                    $"Supply data in `{nameof(CoachingSessionModel)}` first!");
            }
            return data.Select(s => s.CopyPropertiesTo(
                new CoachingSessionRecord { submissionTime = s.submissionTime },
                PROPERTY_NAMES_BRIEF)).ToArray();
        }

        public CoachingSessionBrief RetrieveLatestSessionBrief()
        {
            if (data == null)
            {
                throw new InvalidOperationException(
                    $"Supply data in `{nameof(CoachingSessionModel)}` first!");
            }
            switch (latestSubmittedId)
            {
                case -1:
                    throw new InvalidOperationException(
                        $"{nameof(RetrieveBrief)} in `{nameof(CoachingSessionModel)}` first!");
                case 0:
                    return null;
                default:
                    // latestSubmittedId is an id between 1 and Length here, so id - 1 is a valid
                    // index.
                    return data[latestSubmittedId - 1].CopyPropertiesTo(
                        new CoachingSessionBrief(), PROPERTY_NAMES_BRIEF);
            }
        }

        public (CoachingSessionRecord lastSession, DateTime? lastRegularCoaching, DateTime? lastInterimEvaluation) GetPreviousSessionDate()
        {
            if ((data == null) || data.Length == 0 || (currentId == 0))
            {
                throw new InvalidOperationException(
                    $"Supply data in `{nameof(CoachingSessionModel)}` first!");
            }
            // The first session has no predecessor, so it gets an empty record and no dates.
            if (currentId == 1)
            {
                return (new CoachingSessionRecord(), null, null);
            }

            var previousSession = data[currentId - 2];
            var previousSessionType = previousSession.sessionType;
            var previousSessionRecord = new CoachingSessionRecord
            { sessionType = previousSessionType, sessionDate = previousSession.sessionDate };
            DateTime? lastRegularCoachingDate;
            DateTime? lastInterimEvaluationDate;
            if (previousSessionType == SessionType.REGULAR)
            {
                lastRegularCoachingDate = previousSession.sessionDate;
                // This finds the highest INTERIM id before the current session; 0 means there is
                // none and the date is null.
                var lastInterimSessionId = data.Where(s => (s.sessionId < currentId)
                        && (s.sessionType == SessionType.INTERIM))
                    .Max(s => (int?)s.sessionId) ?? 0;
                lastInterimEvaluationDate = (lastInterimSessionId <= 0) ? null
                    : data[lastInterimSessionId - 1].sessionDate;
            }
            else
            {
                lastInterimEvaluationDate = previousSession.sessionDate;
                // This branch needs at least one earlier REGULAR session, because Max over an
                // empty sequence of int throws.
                var lastRegularSessionId = data.Where(s => (s.sessionId < currentId)
                        && (s.sessionType == SessionType.REGULAR))
                    .Max(s => s.sessionId);
                lastRegularCoachingDate = data[lastRegularSessionId - 1].sessionDate;
            }

            return (previousSessionRecord, lastRegularCoachingDate, lastInterimEvaluationDate);
        }

        public CoachingSessionBrief GetNextEvaluationSession()
        {
            if (data == null)
            {
                throw new InvalidOperationException(
                    $"Supply data in `{nameof(CoachingSessionModel)}` first!");
            }
            // currentId must be set, or the index -1 throws.
            if (data[currentId - 1].sessionType != SessionType.REGULAR)
            {
                throw new InvalidOperationException("Must be a regular coaching session!");
            }

            // Throws when no non-regular session follows, because CopyPropertiesTo cannot read
            // from a null source.
            return data.Skip(currentId)
                .FirstOrDefault(s => s.sessionType != SessionType.REGULAR)
                .CopyPropertiesTo(new CoachingSessionBrief(), PROPERTY_NAMES_BRIEF);
        }

        public CoachingSessionRecord RetrieveCurrent()
        {
            var coachingSession = datum;
            var decryptionContext = new CoachingSessionRecord
            {
                tokenPrevious = data.Take(currentId - 1).AsParallel()
                    .Sum(s => s.tokenEarned - s.tokenRedeemed)
            };
            var keyPair = (coachingSession.studentId, KEY_SEQUENCE_BASE + coachingSession.sessionId);

            byte[] exactKey = null;
            // The stored key is swapped for its shortened form; with no key, DecryptOne receives
            // null.
            if (Session.studentKeys.ContainsKey(keyPair))
            {
                Session.studentKeys[keyPair].Shorten(out exactKey);
                Session.studentKeys[keyPair] = exactKey;
            }

            return coachingSession.DecryptOne(decryptionContext, exactKey, PROPERTY_NAMES);
        }

        public static (string, string) UpdatePartially(int studentId, int sessionId,
            string propertyName, object newValue)
        {
            return RepositoryAgent.Run(UpdateCommand(studentId, sessionId, propertyName, newValue));
        }

        public static (string, string) AutoUpsert(int studentId,
            CoachingTimelineContext context)
        {
            var coachingSessionModel = new CoachingSessionModel();
            var futureCoachingSessions = coachingSessionModel.RetrieveFuture(studentId, context);

            // The order matters. The select comes first so the delete's Verify can read its rows
            // at i - 1. skipCurrent allows the session just before the future range to stay
            // unsubmitted. The upsert then writes the regenerated sessions. An invalid context
            // throws in RetrieveFuture before any command runs.
            var agent = new RepositoryAgent(new Command[] {
                SelectCoreCommand(studentId),
                DeleteCommand(studentId, futureCoachingSessions, skipCurrent: true),
                UpsertCommand(futureCoachingSessions)
            });
            return agent.Execute(readOnly: false);
        }

        public CoachingSessionModel SupplyData(IEnumerable<object> data)
        {
            // Sessions may arrive in any order, but duplicates or gaps throw; for example, ids 2,
            // 1, 3 pass and ids 1, 3 throw. An empty input passes.
            this.data = data.Cast<CoachingSession>().OrderBy(s => s.sessionId).ToArray();
            if (!this.data.Select(s => s.sessionId).SequenceEqual(
                Enumerable.Range(1, this.data.Length)))
            {
                throw new ArgumentException("The session ID must be sequential!");
            }
       
            return this;
        }

        public CoachingSessionModel SupplyExtraData(IEnumerable<object> data)
        {
            // Single requires exactly one session. It replaces the summary row with this full
            // record, so later calls see its details.
            var coachingSession = (CoachingSession)data.Single();
            currentId = coachingSession.sessionId;
            if ((this.data == null) || (this.data.Length < currentId))
            {
                throw new InvalidOperationException(
                    $"Supply data in `{nameof(CoachingSessionModel)}` first!");
            }

            this.data[currentId - 1] = coachingSession;
            return this;
        }

        public static CoachingSessionBrief[] GenerateOverall(int total, int interval,
            CoachingSessionBrief[] pastCoachingSessionBriefs)
        {
            pastCoachingSessionBriefs ??= new CoachingSessionBrief[0];
            var oldLength = pastCoachingSessionBriefs.Length;
            // total must grow the timeline. It may equal the past length only when the past
            // already ends in FINAL, and then nothing is appended.
            if ((total < oldLength) || (total == 0) || ((total == oldLength)
                && (pastCoachingSessionBriefs[oldLength - 1]?.sessionType != SessionType.FINAL)))
            {
                throw new ArgumentException($"`total` should be larger than length of " +
                    $"`{nameof(pastCoachingSessionBriefs)}`!");
            }
            // Each group of interval REGULAR sessions is followed by one INTERIM session, so the
            // cycle is interval + 1. int.MaxValue is kept as is to avoid overflow, which means no
            // INTERIM.
            interval = (interval != int.MaxValue) ? (interval + 1) : int.MaxValue;

            CoachingSessionBrief[] futureCoachingSessionBriefs;
            futureCoachingSessionBriefs = Enumerable
                .Range(pastCoachingSessionBriefs.Length + 1, total - oldLength)
                .Select((id, i) => new CoachingSessionBrief {
                    sessionId = id, sessionType = (++i % interval == 0)
                        ? SessionType.INTERIM : SessionType.REGULAR })
                .ToArray();
            if (total - oldLength > 0)
            {
                futureCoachingSessionBriefs[total - oldLength - 1].sessionType = SessionType.FINAL;
            }

           return pastCoachingSessionBriefs.Concat(futureCoachingSessionBriefs).ToArray();
        }
    }
}
