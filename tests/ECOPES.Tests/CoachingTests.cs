/*
 * Drives the coaching jobs end to end against a fresh copy of the shipped database. Most tests
 * first call Student, which resets the file and seeds one student with a chosen session pattern.
 * They then call SignIn to refill the static Session maps, and only after that build collations or
 * contexts. Outcomes are checked two ways: by the status code each call returns, which is "M0" on
 * every path expected to succeed, and by rows read back through Rows or SmallGoalIds. Validation
 * is checked apart from storage through Codes, which runs one property's attributes on a supplied
 * value.
 */
using System.ComponentModel.DataAnnotations;
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Record.Common;
using ECOPES.Record.Student;
using ECOPES.Record.Users;
using OxyPlot.Series;
using Xunit;

namespace ECOPES.Tests
{
    /// <summary>
    /// Module 4 jobs on the shipped reference data. Texts stay empty, so no AES runs; every key
    /// a job needs is put in the session first, so no recovery key (RSA) is made.
    /// </summary>
    public class CoachingTests
    {
        /// <summary>
        /// COACH is the coachId that Student gives the student in both the brief and the
        /// StudentDetail row, so SignIn(COACH) signs in as the student's own coach and another id,
        /// such as 100, does not.
        /// </summary>
        const int STUDENT = 7, COACH = 1001;
        /// <summary>
        /// DAY is relative to the run day, so a weekly pattern of a few sessions from DAY always
        /// lies in the past.
        /// </summary>
        static readonly DateTime DAY = DateTime.Today.AddDays(-60);

        static void SignIn(int userId, params int[] sessionIds)
        {
            // The static maps are replaced wholesale, so nothing from an earlier test survives.
            // Slot 0 carries the given userId.
            Session.userBriefs = new() { [0] = new UserBrief { id = userId, name = "Me" }, [COACH] = new UserBrief { id = COACH, name = "Coach" } };
            Session.studentBriefs = new() { [STUDENT] = new StudentBrief { id = STUDENT, coachId = COACH, studentName = "Student" } };
            Session.studentKeys = new();
            // Keys go in for sequences 1, 21, 22 and 23, plus 100+s and 200+s for each session id
            // passed. For example, SignIn(COACH, 3) also adds 103 and 203. Each key is a new
            // 32-byte array.
            foreach (var sequence in new[] { 1, 21, 22, 23 }.Concat(sessionIds.SelectMany(s => new[] { 100 + s, 200 + s })))
                Session.studentKeys[(STUDENT, sequence)] = new byte[32];
        }

        /// <summary>
        /// The shipped file plus a student with a submitted goal setting, two small goals and the
        /// given sessions (R, I or F; upper case when submitted), one a week from DAY.
        /// </summary>
        static void Student(string sessions = null)
        {
            // The working database is overwritten with the shipped file, so each test that calls
            // Student starts from the same reference rows.
            TestDatabase.CopyShipped();
            using var database = TestDatabase.Open();
            database.GetCollection<StudentDetail>().Insert(new StudentDetail { id = STUDENT, coachId = COACH, status = Status.ACTIVE });
            // With no pattern the student has no goal setting, goals or sessions: the blank state
            // the goal setting test starts from.
            if (sessions == null) return;
            // estimatedSessions equals the pattern length, and submissionTime DAY marks the goal
            // setting as submitted.
            database.GetCollection<CoachingGoalSetting>().Insert(new CoachingGoalSetting { id = STUDENT, areaOfConcernId = 1, relatedExecutiveSkills = new[] { 2 }, estimatedSessions = sessions.Length, submissionTime = DAY, bigGoal_aes = new byte[0] });
            // Goals 1 and 2 start the day before DAY, ahead of every seeded session.
            database.GetCollection<CoachingSmallGoal>().Insert(new[] { 1, 2 }.Select(g => new CoachingSmallGoal { studentId = STUDENT, smallGoalId = g, smallGoal_aes = new byte[0], startDate = DAY.AddDays(-1) }));
            database.GetCollection<CoachingRewardPlan>().Insert(new CoachingRewardPlan { studentId = STUDENT, rewardPlan_aes = new byte[0] });
            database.GetCollection<CoachingSession>().Insert(sessions.Select((c, i) => new CoachingSession
            {
                studentId = STUDENT, sessionId = i + 1, sessionDate = char.IsUpper(c) ? DAY.AddDays(7 * i) : null,
                sessionType = char.ToUpper(c) switch { 'I' => SessionType.INTERIM, 'F' => SessionType.FINAL, _ => SessionType.REGULAR },
                submissionTime = char.IsUpper(c) ? DAY.AddDays(7 * i) : null
            }));
        }

        /// <summary>
        /// Each call opens its own connection and filters in memory after FindAll, so it sees
        /// whatever the last job wrote.
        /// </summary>
        static T[] Rows<T>(Func<T, bool> where)
        {
            using var database = TestDatabase.Open();
            return database.GetCollection<T>().FindAll().Where(where).ToArray();
        }

        /// <summary>
        /// Untyped documents are read so the stored _id can be compared with CoachingPlan.GetId.
        /// The pairs are sorted by smallGoalId.
        /// </summary>
        static (int id, int smallGoalId)[] SmallGoalIds()
        {
            using var database = TestDatabase.Open();
            return database.GetCollection(nameof(CoachingSmallGoal)).FindAll().Select(d => (d["_id"].AsInt32, d["smallGoalId"].AsInt32)).OrderBy(p => p.Item2).ToArray();
        }

        /// <summary>
        /// Takes the first letter of each type name in session order, the letters Student accepts,
        /// e.g. "RRIRRRF".
        /// </summary>
        static string SessionTypes() => string.Concat(Rows<CoachingSession>(s => s.studentId == STUDENT).OrderBy(s => s.sessionId).Select(s => s.sessionType.ToString()[0]));

        /// <summary>
        /// The codes a binding's GeneralValidationRule reports for a value.
        /// </summary>
        static string Codes(object target, string member, object value)
        {
            var results = new List<ValidationResult>();
            // The supplied value is checked, not the property's current one. Because target is the
            // object instance, validators can read its other members.
            Validator.TryValidateProperty(value, new ValidationContext(target) { MemberName = member }, results);
            // Sorting makes two failures read "E423,E424" whatever order they were raised in. No
            // failure gives an empty string.
            return string.Join(",", results.Select(r => r.ErrorMessage).OrderBy(c => c));
        }

        [Fact]
        public void GoalSetting_SavesADraftSubmitsAndUpdates_WithAccessPerRoleAndState()
        {
            // With no goal setting stored, the coach retrieves a blank, editable record.
            Student();
            SignIn(COACH);
            var collation = new CoachingPlanningModelCollation(STUDENT);
            var record = collation.Retrieve(out var status);
            Assert.Equal("M0", status.Item1);
            Assert.Equal(Access.EDIT, record.bothGoalContext.access);
            Assert.True(record.bothGoalContext.isEditingInGoalSetting && record.bothGoalContext.isAddingSmallGoalEnabled);
            Assert.True(record.coachingTimelineContext.isConfirmTotalNumberShown && record.coachingTimelineContext.isEstimatedNumberEnabled);

            record.areaOfConcernIndex = 1;
            // Index 2 of the shipped executive skills holds id 3, which is why the draft reports
            // skill 3 as selected.
            record.bothGoalContext.executiveSkillRecords[2].isSelected = true;
            record.bothGoalContext.smallGoals[0].proposedStartDate = DAY;
            record.bothGoalContext.AddSmallGoal();
            record.bothGoalContext.smallGoals[1].proposedStartDate = DAY.AddDays(7);
            record.coachingTimelineContext.estimatedNumberOfSessions = "10";
            // UpdateTimeline(true) builds the ten briefs from the typed estimate "10".
            record.coachingTimelineContext.UpdateTimeline(true);
            // Saving with false keeps a draft, so the reload is still editable.
            Assert.Equal("M0", collation.Save(record, false).Item1);

            var draft = new CoachingPlanningModelCollation(STUDENT).Retrieve(out _);
            Assert.Equal(Access.EDIT, draft.bothGoalContext.access);
            Assert.Equal(Access.EDIT, draft.coachingTimelineContext.access);
            Assert.Equal(new[] { 1, 2 }, draft.bothGoalContext.smallGoals.Select(g => g.smallGoalId));
            Assert.Equal(new[] { 3 }, draft.bothGoalContext.executiveSkillRecords.Where(s => s.isSelected).Select(s => s.id));
            Assert.Equal(1, draft.areaOfConcernIndex);
            Assert.Equal(10, draft.coachingTimelineContext.allCoachingSessionBriefs.Length);
            // One diagram entry per small goal. The second carries the single selected skill 3,
            // its shipped name and the start set above.
            var diagram = CoachingGoalSettingModel.Transform(2, draft);
            Assert.Equal(new[] { 1, 2 }, diagram.Select(d => d.smallGoalId));
            Assert.Equal((1, 3, "Emotional Control", DAY.AddDays(7)), (diagram[1].executiveSkillCount, diagram[1].executiveSkillIdOne, diagram[1].executiveSkillNameOne, diagram[1].startDate.DateTime));

            // Saving the same record with true submits it, after which both contexts come back
            // locked.
            Assert.Equal("M0", collation.Save(record, true).Item1);
            var submitted = new CoachingPlanningModelCollation(STUDENT).Retrieve(out _);
            Assert.Equal(Access.LOCK, submitted.bothGoalContext.access);
            Assert.Equal(Access.LOCK, submitted.coachingTimelineContext.access);
            Assert.True(submitted.bothGoalContext.isLocked && !submitted.coachingTimelineContext.isSubmitEnabled);

            // Edit_Click, then a longer timeline and Update
            submitted.bothGoalContext.access = submitted.coachingTimelineContext.access = Access.EDIT;
            Assert.True(submitted.coachingTimelineContext.isSubmitEnabled);
            submitted.coachingTimelineContext.actualNumberOfSessions = "12";
            submitted.coachingTimelineContext.UpdateTimeline(true);
            // Update rewrites the sessions to the new actual count: twelve rows instead of ten.
            Assert.Equal("M0", new CoachingPlanningModelCollation(STUDENT).Update(submitted).Item1);
            Assert.Equal(12, Rows<CoachingSession>(s => s.studentId == STUDENT).Length);

            // Id 100 is not the student's coach, so the same records come back view-only and
            // dimmed.
            SignIn(100);
            var viewed = new CoachingPlanningModelCollation(STUDENT).Retrieve(out _);
            Assert.Equal(Access.VIEW, viewed.bothGoalContext.access);
            Assert.Equal(Access.VIEW, viewed.coachingTimelineContext.access);
            Assert.True(viewed.bothGoalContext.isBackgroundDimmed && !viewed.bothGoalContext.isAddingSmallGoalEnabled && !viewed.coachingTimelineContext.isSubmitEnabled);
        }

        [Fact]
        public void Timeline_GeneratesInterimsAndFinal_AndReportsItsErrorCodes()
        {
            // With interval 3, every fourth session is interim and the last is final: RRRIRRRIRF,
            // giving interims 4 and 8.
            var overall = CoachingSessionModel.GenerateOverall(10, 3, null);
            Assert.Equal(new[] { 4, 8 }, overall.Where(b => b.sessionType == SessionType.INTERIM).Select(b => b.sessionId));
            Assert.Equal(SessionType.FINAL, overall.Last().sessionType);
            var regenerated = CoachingSessionModel.GenerateOverall(7, 2, overall.Take(2).ToArray());
            Assert.Equal("RRRRIRF", string.Concat(regenerated.Select(b => b.sessionType.ToString()[0])));
            // One session cannot hold an interval of 2, so generation throws.
            Assert.Throws<ArgumentException>(() => CoachingSessionModel.GenerateOverall(1, 2, overall));

            var timeline = CoachingTimelineContext.Create(new CoachingGoalSettingRecord { id = STUDENT }, null, new CoachingSessionBrief[0]);
            timeline.access = Access.EDIT;
            // The estimate's accepted range rejects 4 and 81 but admits 80.
            Assert.Equal("E409", Codes(timeline, nameof(timeline.estimatedNumberOfSessions), "4"));
            Assert.Equal("E409", Codes(timeline, nameof(timeline.estimatedNumberOfSessions), "81"));
            Assert.Equal("", Codes(timeline, nameof(timeline.estimatedNumberOfSessions), "80"));
            // Before any stage is confirmed, stageError is nonzero and reports E411.
            Assert.Equal("E411", Codes(timeline, nameof(timeline.stageError), timeline.stageError));

            timeline.estimatedNumberOfSessions = "10";
            timeline.UpdateTimeline(true);
            timeline.changeTimelineStage.Execute("CONFIRMED_TOTAL_NUMBER");
            timeline.changeTimelineStage.Execute("EDITING_INTERVAL");
            timeline.intervalNumberOfSessions = "10";
            // An interval of 10 in ten sessions gives E410, and 4 clears it to 0.
            Assert.Equal("E410", Codes(timeline, nameof(timeline.intervalNumberOfSessionsError), timeline.intervalNumberOfSessionsError));
            timeline.intervalNumberOfSessions = "4";
            Assert.Equal(0, timeline.intervalNumberOfSessionsError);
            // UpdateTimeline(false) keeps the total of 10 and reapplies interval 4. The interim
            // falls at 5, and the tenth slot is the final, so there is no second interim.
            timeline.UpdateTimeline(false);
            Assert.Equal(new[] { 5 }, timeline.allCoachingSessionBriefs.Where(b => b.sessionType == SessionType.INTERIM).Select(b => b.sessionId));

            timeline.changeTimelineStage.Execute("CUSTOMISING");
            Assert.True(timeline.isTimelineEnabled);
            // Moving the interim from 5 to 1 gives E412. The flag is set before each check so that
            // interims are included in the timeline error.
            timeline.allCoachingSessionBriefs[0].sessionType = SessionType.INTERIM;
            timeline.allCoachingSessionBriefs[4].sessionType = SessionType.REGULAR;
            timeline.willTimelineErrorIncludeInterim = true;
            Assert.Equal("E412", Codes(timeline, nameof(timeline.timelineError), timeline.timelineError));
            // With no interim left at all, the code becomes E413.
            timeline.allCoachingSessionBriefs[0].sessionType = SessionType.REGULAR;
            timeline.willTimelineErrorIncludeInterim = true;
            Assert.Equal("E413", Codes(timeline, nameof(timeline.timelineError), timeline.timelineError));
            timeline.changeTimelineStage.Execute("CONFIRMED");
            Assert.Equal(0, timeline.stageError);

            // The timeline is built from a submitted goal setting with six generated sessions,
            // whose first brief has uneditableSessionId 5. Here an actual count of 5 is refused
            // with E416, and 81 with E415.
            var submitted = CoachingTimelineContext.Create(new CoachingGoalSettingRecord { id = STUDENT, submissionTime = DAY },
                SessionType.INTERIM, CoachingSessionModel.GenerateOverall(6, 2, null).With(b => b[0].uneditableSessionId = 5));
            submitted.actualNumberOfSessions = "5";
            Assert.Equal("E416", Codes(submitted, nameof(submitted.actualNumberOfSessionsError), submitted.actualNumberOfSessionsError));
            submitted.actualNumberOfSessions = "81";
            Assert.Equal("E415", Codes(submitted, nameof(submitted.actualNumberOfSessionsError), submitted.actualNumberOfSessionsError));
        }

        [Fact]
        public void NextSession_FollowsTheSessionTypesAndSubmissions()
        {
            // Sessions 1 and 2 are submitted. Interim 3, regular 4, interim 5 and final 6 are
            // open.
            Student("RRirif");
            CoachingSessionBrief Next(SessionType? type) => CoachingSessionModelCollation.GetNextSessionByType(STUDENT, type, out _);

            // Expected: the next session is interim 3, asking for an interim also gives 3, and no
            // final is offered yet.
            Assert.Equal((3, SessionType.INTERIM), (Next(null).sessionId, Next(null).sessionType));
            Assert.Equal(3, Next(SessionType.INTERIM).sessionId);
            Assert.Null(Next(SessionType.FINAL));

            using (var database = TestDatabase.Open())
            {
                var sessions = database.GetCollection<CoachingSession>();
                // Marks sessions 1 to 5 submitted, leaving only the final open.
                sessions.Update(sessions.FindAll().Where(s => s.sessionId < 6).Select(s => s.With(o => o.submissionTime = DAY)));
            }
            // Now the next session is final 6, while asking for an interim gives 5.
            Assert.Equal((6, SessionType.FINAL), (Next(null).sessionId, Next(null).sessionType));
            Assert.Equal(5, Next(SessionType.INTERIM).sessionId);
            Assert.Equal(6, Next(SessionType.FINAL).sessionId);

            // A goal setting holding only the id makes the lookup return null with ERROR.
            using (var database = TestDatabase.Open()) database.GetCollection<CoachingGoalSetting>().Update(new CoachingGoalSetting { id = STUDENT });
            Assert.Null(CoachingSessionModelCollation.GetNextSessionByType(STUDENT, null, out var status));
            Assert.Equal(StatusExtension.ERROR, status);
        }

        [Fact]
        public void RegularSession_SavesItsFieldsAndSubmits_WithTheToolboxOfTheShippedData()
        {
            Student("Rrirf");
            using (var database = TestDatabase.Open())
                database.GetCollection<CoachingPlan>().Insert(new[] { 1, 2 }.Select(g => new CoachingPlan { studentId = STUDENT, sessionId = 1, smallGoalId = g, plan_aes = new byte[0] }));
            // Session 2's keys, 102 and 202, are added to the base ones.
            SignIn(COACH, 2);
            var collation = new CoachingSessionModelCollation(STUDENT);
            var context = collation.Retrieve(2, out var status);
            Assert.Equal("M0", status.Item1);
            Assert.True(context.isEditing);
            Assert.Equal(3, context.nextEvaluationSession.sessionId);
            var reviewed = context.bothGoalContext.reviewingSmallGoalContexts;
            Assert.Equal(new[] { 1, 1 }, reviewed.Select(g => g.previousPlanSessionId));

            context.sessionDate = DAY.AddDays(7);
            // UpdatePartially saves one named field at a time, before the whole context is saved.
            Assert.Equal("M0", CoachingSessionModel.UpdatePartially(STUDENT, 2, "sessionDate", context.sessionDate).Item1);
            context.tokenEarnedString = "3";
            Assert.Equal("M0", CoachingSessionModel.UpdatePartially(STUDENT, 2, "tokenEarned", 3).Item1);
            Assert.Equal("M0", CoachingSessionModelCollation.UpdatePartially(context).Item1);
            reviewed[0].participationIndex = 2;
            // The stored participation is the index plus one: index 2 reads back as 3 on session
            // 1's plan for goal 1, while goal 2's stays 0.
            Assert.Equal("M0", CoachingPlanModel.UpdatePartially(reviewed[0], reviewed[0].participationIndex + 1).Item1);
            Assert.Equal("M0", CoachingSessionModelCollation.SavePartially(reviewed[0], SessionType.REGULAR).Item1);
            // Submitting makes session 2 view-only and gives it its own plans for both goals.
            Assert.Equal("M0", collation.Submit(context).Item1);

            var reloaded = new CoachingSessionModelCollation(STUDENT).Retrieve(2, out _);
            Assert.True(reloaded.isViewing && reloaded.submissionTime.HasValue);
            // Texts are empty, so the evaluation reads back as "".
            Assert.Equal((DAY.AddDays(7), 3, ""), (reloaded.sessionDate.Value, reloaded.tokenEarned, reloaded.evaluation));
            Assert.Equal(new[] { 1, 2 }, Rows<CoachingPlan>(p => p.sessionId == 2).Select(p => p.smallGoalId).OrderBy(i => i));
            Assert.Equal(new[] { 3, 0 }, Rows<CoachingPlan>(p => p.sessionId == 1).OrderBy(p => p.smallGoalId).Select(p => p.participation));

            // Screen48's records, expanded for the goal setting's skill 2
            var toolbox = context.toolCategoryDetailRecords;
            // The shipped data holds eleven tool categories, for executive skills 1 to 11.
            Assert.Equal(Enumerable.Range(1, 11), toolbox.Select(c => c.executiveSkillId));
            Assert.All(toolbox, c => Assert.True(c.executiveSkillName.HasValue && c.overviewLink.HasValue && c.toolSubCategoryContexts.Length > 0));
            var skill2 = toolbox[1].toolSubCategoryContexts.Single();
            // Only skill 2's subcategory starts expanded, matching the seeded goal setting's
            // related skill 2.
            Assert.True(skill2.isExpanded && !toolbox[0].toolSubCategoryContexts[0].isExpanded);
            Assert.NotNull(skill2.toolItemViewers.Single().link.Value.En);
            Assert.NotNull(skill2.name.Value.Tc);

            // A student with no small goals yet has no goals to review.
            Assert.Empty(new CoachingPlanModel().SupplyData(new object[0]).SupplyCurrentData(new object[0]).RetrieveCurrentAndLast(new CoachingSmallGoalRecord[0], 1, false, null));
        }

        [Fact]
        public void SessionDate_ReachesTheGoalsOnlyWithoutAnError_EvenInTheFirstSession()
        {
            var goal = new CoachingSessionSmallGoalContext(new CoachingSmallGoalRecord { studentId = STUDENT, smallGoalId = 1, startDate = DAY }, new CoachingSessionBrief { sessionId = 1 });
            // The first session has no previous one, and no view reads the error in between.
            var session = new CoachingSessionContext { bothGoalContext = new BothGoalContext { smallGoals = new() { goal } } };

            // DAY raises no error, so the goal takes the date.
            session.sessionDate = DAY;
            Assert.Equal((0, DAY), (session.sessionDateError, goal.sessionDate));
            // Tomorrow is an error, so the goal's date becomes null instead of keeping DAY.
            session.sessionDate = DateTime.Today.AddDays(1);
            Assert.Null(goal.sessionDate);
        }

        [Fact]
        public void InterimEvaluation_AddsAndRemovesGoals_SavesTheTimeline_ReportsAndSubmits()
        {
            // Interim session 3 is open, and 1 and 2 are submitted.
            Student("RRirf");
            SignIn(COACH, 3);
            var collation = new CoachingSessionModelCollation(STUDENT);
            var context = collation.Retrieve(3, out var status);
            Assert.Equal("M0", status.Item1);
            var both = context.bothGoalContext;
            Assert.True(both.isAddingSmallGoalEnabled && context.coachingTimelineContext.isChangeTotalNumberShown);
            // Adds a goal created in session 3 to the context, stores it at once and returns its
            // context.
            CoachingSessionSmallGoalContext Add()
            {
                var record = new CoachingSmallGoalRecord { studentId = STUDENT, startDate = DateTime.Today, createdSessionId = 3 };
                Assert.True(both.AddSmallGoal(record));
                Assert.Equal("M0", CoachingSmallGoalModel.CreateInstantly(record).Item1);
                return (CoachingSessionSmallGoalContext)both.smallGoals.Last();
            }

            var third = Add();
            var fourth = Add();
            // Deleting goal 3 from storage and then from the context renumbers the later goal, so
            // the fourth becomes 3.
            Assert.Equal("M0", CoachingSmallGoalModel.DeleteOne(third).Item1);
            both.removeSmallGoalCommand.Execute(third.smallGoalId);
            Assert.Equal(3, fourth.smallGoalId);
            fourth.proposedStartDate = DateTime.Today.AddDays(3);
            Assert.Equal("M0", CoachingSmallGoalModel.UpdatePartially(fourth).Item1);
            Add();
            // Four goals remain, ids 1 to 4, each stored under CoachingPlan.GetId(STUDENT, 0, id).
            Assert.Equal(new[] { 1, 2, 3, 4 }.Select(g => (CoachingPlan.GetId(STUDENT, 0, g), g)), SmallGoalIds());
            Assert.Equal(DateTime.Today.AddDays(3), Rows<CoachingSmallGoal>(g => g.smallGoalId == 3).Single().proposedStartDate);
            var fresh = (CoachingSessionSmallGoalContext)new CoachingSessionModelCollation(STUDENT).Retrieve(3, out _).bothGoalContext.smallGoals[2];
            // A goal added in this session, once reloaded, is not shown in the chart.
            Assert.False(fresh.isShownInChart);

            // TimelineArrangement.ConfirmArrangement_Click with IsAutomaticallySaved
            var timeline = context.coachingTimelineContext;
            timeline.changeTimelineStage.Execute("EDITING_TOTAL_NUMBER");
            timeline.actualNumberOfSessions = "7";
            timeline.UpdateTimeline(true);
            // Changing the total to 7 and upserting at once gives RRIRRRF. Sessions 1 and 2 stay,
            // interim 3 is kept and 7 becomes the final.
            Assert.Equal("M0", CoachingSessionModel.AutoUpsert(timeline.studentId, timeline).Item1);
            Assert.Equal("RRIRRRF", SessionTypes());

            context.sessionDate = DAY.AddDays(14);
            both.bigGoalContext.attainment = 6;
            // The report starts with the big goal as id 0, then goals 1 to 4. Goal 3 is fresh with
            // its proposed start, and the big goal's 6 lands in chart[1, 1] of this first
            // evaluation.
            var report = CoachingEvaluationModel.Transform(context, "Big;Goal {0};Big;Goal {0}", 2);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, report.Select(r => r.smallGoalId));
            Assert.Equal(DateTime.Today.AddDays(3), report[3].startDate.Date);
            Assert.True(report[3].isFresh && !report[1].isFresh);
            Assert.Equal(1, report[0].evaluationSessionNumber);
            Assert.Equal(6, report[0].chart[1, 1]);

            Assert.Equal("M0", collation.Submit(context).Item1);
            // Session 3 gets three rows in goal order: 6, then -1 for goals 1 and 2, which were
            // not rated. The goals created in this session get none.
            Assert.Equal(new[] { 6, -1, -1 }, Rows<CoachingEvaluation>(e => e.sessionId == 3).OrderBy(e => e.smallGoalId).Select(e => e.attainment));
            // Submitting turns goal 3's proposed date into its start date.
            Assert.Equal(DateTime.Today.AddDays(3), Rows<CoachingSmallGoal>(g => g.smallGoalId == 3).Single().startDate);
            Assert.NotNull(Rows<CoachingSession>(s => s.sessionId == 3).Single().submissionTime);
        }

        [Fact]
        public void FinalEvaluation_Submits_AndTheAttainmentChartsPlotEachEvaluation()
        {
            // Sessions 1 to 4 are submitted, including interim 3, and only final 5 is open.
            Student("RRIRf");
            using (var database = TestDatabase.Open())
                database.GetCollection<CoachingEvaluation>().Insert(new[] { (0, 4), (1, 5) }.Select(e => new CoachingEvaluation { studentId = STUDENT, sessionId = 3, smallGoalId = e.Item1, attainment = e.Item2, progress_aes = new byte[0] }));
            SignIn(COACH, 5);
            var collation = new CoachingSessionModelCollation(STUDENT);
            var context = collation.Retrieve(5, out var status);
            Assert.Equal("M0", status.Item1);
            context.sessionDate = DAY.AddDays(28);
            var changed = new List<string>();
            context.bothGoalContext.bigGoalContext.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            context.bothGoalContext.bigGoalContext.attainment = 8;
            // Setting attainment raises PropertyChanged for plotModel, so the chart is rebuilt.
            Assert.Contains(nameof(CoachingSessionSmallGoalContext.plotModel), changed);
            ((CoachingSessionSmallGoalContext)context.bothGoalContext.smallGoals[1]).attainment = 7;
            (double, double)[] Points(CoachingSessionSmallGoalContext goal) => ((ScatterSeries)goal.plotModel.Series.Single()).Points.Select(p => (p.X, p.Y)).ToArray();
            // There is one point per evaluation with x counting from 1: session 3's 4, then this
            // session's 8.
            Assert.Equal(new[] { (1.0, 4.0), (2.0, 8.0) }, Points(context.bothGoalContext.bigGoalContext));

            Assert.Equal("M0", collation.Submit(context).Item1);
            // Goal 1 was not rated, so its row holds -1. Goal 2, at smallGoals[1], holds 7.
            Assert.Equal(new[] { 8, -1, 7 }, Rows<CoachingEvaluation>(e => e.sessionId == 5).OrderBy(e => e.smallGoalId).Select(e => e.attainment));

            var profile = StudentProfileModelCollection.RetrieveOverview(STUDENT, out status);
            Assert.Equal("M0", status.Item1);
            Assert.True(profile.isFinalEvaluationSubmitted);
            Assert.Equal(new[] { (1.0, 4.0), (2.0, 8.0) }, Points(profile.bigGoal));
            // The overview plots the same points. Goal 2 had no session 3 row, so its first point
            // is -1.
            Assert.Equal(new[] { (1.0, -1.0), (2.0, 7.0) }, Points(profile.smallGoals[1]));
        }

        [Fact]
        public void GoalSettingAndSessionRecords_ReportTheirValidationCodes()
        {
            var record = new GoalSettingAndPlanningRecord();
            var both = new BothGoalContext { executiveSkillRecords = new[] { new ECOPES.Record.Rubric.ExecutiveSkillRecord() } };
            // The only executive skill is unselected, and the last session date and last regular
            // date are both DAY.
            var session = new CoachingSessionContext { bothGoalContext = both, lastCoachingSession = new CoachingSessionRecord { sessionDate = DAY }, lastRegularCoachingDate = DAY };
            var goal = CoachingSessionSmallGoalContext.Empty;
            // 3001 characters, too long for every text field tested.
            var text = new string('x', 3001);
            // Each case gives target, member, value and the sorted codes expected. For the session
            // date, DAY itself gives E424, a day earlier gives E423 and E424, and a year later
            // gives E422.
            var cases = new (object target, string member, object value, string codes)[] {
                (record, nameof(record.areaOfConcernIndex), record.areaOfConcernIndex, "E401"),
                (record, nameof(record.areaOfConcernIndex), 4, ""),
                (record, nameof(record.rewardPlan), text, "E408"),
                (record, nameof(record.remark), text, "E414"),
                (both, nameof(both.bigGoal), "ab", "E402"),
                (both, nameof(both.executiveSkillsCount), both.executiveSkillsCount, "E403"),
                (CoachingSmallGoalContext.Blank, nameof(goal.smallGoal), "", "E404"),
                (CoachingSmallGoalContext.Blank, nameof(goal.proposedStartDate), null, "E405"),
                (session, nameof(session.sessionDateError), session.sessionDateError, "E421"),
                (session, nameof(session.sessionDateError), session.With(s => s.sessionDate = DAY.AddYears(1)).sessionDateError, "E422"),
                (session, nameof(session.sessionDateError), session.With(s => s.sessionDate = DAY).sessionDateError, "E424"),
                (session, nameof(session.sessionDateError), session.With(s => s.sessionDate = DAY.AddDays(-1)).sessionDateError, "E423,E424"),
                (session, nameof(session.tokenEarnedString), "1000", "E429"),
                (session, nameof(session.tokenRedeemedString), "", "E431"),
                (session, nameof(session.tokenBalanceError), session.With(s => s.tokenRedeemedString = "1").tokenBalanceError, "E432"),
                (session, nameof(session.evaluation), text, "E427"),
                (goal, nameof(goal.participationIndex), -2, "E426"),
                (goal, nameof(goal.attainment), 11, "E444"),
                (goal, nameof(goal.progress), text, "E445"),
                (goal, nameof(goal.currentPlan), text, "E428"),
                (goal, nameof(goal.continuity), Continuity.NIL, "E446"),
                (goal, nameof(goal.startDateError), goal.startDateError, "E469"),
                (goal, nameof(goal.startDateError), 12, "E442,E443"),
            };
            // Pairing the member with its codes makes a failing case name its member.
            Assert.All(cases, c => Assert.Equal((c.member, c.codes), (c.member, Codes(c.target, c.member, c.value))));
        }
    }
}
