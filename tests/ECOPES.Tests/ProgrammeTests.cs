/*
 * Tests programme evaluations: the yearly summary, creating a new evaluation from the year's
 * students, saving and submitting, deleting with sequence reuse rules, the difficulty list, the
 * report rows and meeting-date validation. A test empties the database, signs in with
 * SignInAsSupervisor, then seeds rows through Seed or inserts them directly before calling
 * ProgrammeEvaluationModelCollation. Seed writes rows through the same GenerateSingle path Save
 * uses and puts the matching keys in Session.userKeys. SaveNew runs the commands of a first Save
 * straight through RepositoryAgent to check how sequences are assigned. The ids used follow
 * ProgrammeEvaluation.GetId, where school year 2024 and sequence 3 give 202403.
 */
using System.ComponentModel.DataAnnotations;
using ECOPES.Entity;
using ECOPES.Model.Programme;
using ECOPES.Model.Utility;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Common;
using ECOPES.Record.Users;
using ECOPES.Repository;
using Xunit;

namespace ECOPES.Tests
{
    /// <summary>
    /// Texts are left empty so that no AES runs; evaluations and their keys are put in place as a
    /// supervisor's login leaves them, since making new keys needs RSA.
    /// </summary>
    public class ProgrammeTests
    {
        /// <summary>
        /// Key 0 is the signed-in supervisor, and the brief for 1001 lets coach names resolve to
        /// "Coach". The key dictionaries are emptied so that only the keys a test adds are present.
        /// </summary>
        static void SignInAsSupervisor()
        {
            Session.userBriefs = new() { [0] = new UserBrief { id = 100, name = "Supervisor" }, [1001] = new UserBrief { id = 1001, name = "Coach" } };
            Session.allPublicKeys = new[] { new byte[1], new byte[1], new byte[1] };
            Session.userKeys = new();
            Session.studentKeys = new();
        }

        /// <summary>
        /// An empty database where coaching has begun, so the CoachingSession collection exists
        /// (LiteDB's grouped queries over a collection never written give a row of nulls).
        /// </summary>
        static void CreateDatabase()
        {
            TestDatabase.CreateEmpty();
            using var database = TestDatabase.Open();
            // Student 99 is used by no test, so this row adds nothing to any review.
            database.GetCollection<CoachingSession>().Insert(new CoachingSession { studentId = 99, sessionId = 1 });
        }

        /// <summary>
        /// A stored evaluation as Save writes it, with its two keys in the session.
        /// </summary>
        static void Seed(int schoolYear, int sequence, bool isDeleted = false)
        {
            using (var database = TestDatabase.Open())
            {
                // isDeleted is set after GenerateSingle, so a deleted evaluation is stored exactly
                // as a live one apart from that flag.
                var entity = new ProgrammeEvaluationModel().GenerateSingle(new ProgrammeEvaluationContext { schoolYear = schoolYear, sequence = sequence, meetingDate = new DateTime(schoolYear, 10, 1) }, new byte[32]);
                entity.isDeleted = isDeleted;
                database.GetCollection<ProgrammeEvaluation>().Insert(entity);
            }
            var id = ProgrammeEvaluation.GetId(schoolYear, sequence);
            // Two keys per evaluation under user 1000, at 1000000 + id and 2000000 + id, for
            // example 1202403 and 2202403 for evaluation 202403.
            Session.userKeys[(1000, 1000000 + id)] = new byte[64];
            Session.userKeys[(1000, 2000000 + id)] = new byte[64];
        }

        /// <summary>
        /// The commands a first Save runs for the evaluation row: the sequence enquiry, then the upsert.
        /// </summary>
        static (string, string) SaveNew(int schoolYear)
        {
            // The same list is handed first to the sequence enquiry and then to the upsert.
            var existing = new List<object>();
            // No sequence is set, so the commands have to pick one.
            var entity = new ProgrammeEvaluationModel().GenerateSingle(new ProgrammeEvaluationContext { schoolYear = schoolYear, meetingDate = DateTime.Today }, new byte[32]);
            // Execute(false) runs both commands and returns a tuple whose Item1 is the status
            // code.
            return new RepositoryAgent(new[] {
                ProgrammeEvaluationModel.EnquireSequenceCommand(schoolYear, existing),
                ProgrammeEvaluationModel.UpsertCommand(entity, false, existing),
            }).Execute(false);
        }

        [Fact]
        public void RetrieveSummary_ListsLiveEvaluationsPerSchoolYearNewestYearFirst()
        {
            TestDatabase.CreateEmpty();
            SignInAsSupervisor();
            // Seeded out of order on purpose: 3 before 1, so the summary is shown to sort by
            // sequence, not by insertion.
            Seed(2024, 3);
            Seed(2024, 1);
            Seed(2024, 2, isDeleted: true);
            Seed(2023, 1);
            // Year 2022 has only a live student and year 2021 only a deleted one; this decides
            // which of those years appear in the summary.
            using (var database = TestDatabase.Open())
                database.GetCollection<StudentDetail>().Insert(new[] {
                    new StudentDetail { id = 1, schoolYear = 2022, status = Status.ACTIVE },
                    new StudentDetail { id = 2, schoolYear = 2021, status = Status.DELETED },
                });

            var summary = ProgrammeEvaluationModelCollation.RetrieveSummary(out var status);

            Assert.Equal("M0", status.tag);
            // Distinct handles the case where the current school year is already one of the seeded
            // years.
            var years = new[] { DateHelper.GetSchoolYear(true), 2024, 2023, 2022 }.Distinct().OrderByDescending(y => y);
            Assert.Equal(years, summary.programmeEvaluationBriefs.Keys);
            // Display numbers count only live evaluations: the deleted sequence 2 is skipped, so
            // 202403 shows as 2.
            Assert.Equal(new[] { (202401, 1), (202403, 2) }, summary.programmeEvaluationBriefs[2024].Select(b => (b.id, b.displaySequence)));
            Assert.Equal(new DateTime(2024, 10, 1), summary.programmeEvaluationBriefs[2024][0].meetingDate);
            // A year with a live student but no evaluation is still listed, with an empty list.
            Assert.Empty(summary.programmeEvaluationBriefs[2022]);
        }

        [Fact]
        public void Create_ReviewsTheYearsLiveStudentsWithTheirCoachAndCoachingDates()
        {
            TestDatabase.CreateEmpty();
            SignInAsSupervisor();
            DateTime first = new(2024, 9, 10), final = new(2025, 5, 20);
            using (var database = TestDatabase.Open())
            {
                // Only student 1 is both live and in 2024. Its encrypted fields are empty arrays,
                // so it can be read without stored ciphertext.
                database.GetCollection<StudentDetail>().Insert(new[] {
                    new StudentDetail { id = 1, coachId = 1001, schoolYear = 2024, status = Status.ACTIVE, studentName_aes = new byte[0], classCode_aes = new byte[0], classNumber_aes = new byte[0], aesInitialVector = new byte[0] },
                    new StudentDetail { id = 2, coachId = 1001, schoolYear = 2024, status = Status.DELETED },
                    new StudentDetail { id = 3, coachId = 1001, schoolYear = 2023, status = Status.ACTIVE },
                });
                database.GetCollection<CoachingSession>().Insert(new[] {
                    new CoachingSession { studentId = 1, sessionId = 1, sessionType = SessionType.REGULAR, sessionDate = first, submissionTime = first },
                    new CoachingSession { studentId = 1, sessionId = 2, sessionType = SessionType.FINAL, sessionDate = final, submissionTime = final },
                });
                // The attainment is recorded on session 2, the final session, so that session's
                // date also becomes the goal-attainment date.
                database.GetCollection<CoachingEvaluation>().Insert(new CoachingEvaluation { studentId = 1, sessionId = 2, smallGoalId = 0, attainment = 7 });
            }
            // The key for student 1 at slot 1, which Create needs to read the student.
            Session.studentKeys[(1, 1)] = new byte[32];

            // The (short) cast marks 2024 as a school year, unlike the int ids such as 202401 used
            // by the other tests.
            var context = new ProgrammeEvaluationModelCollation((short)2024).Create(out var status);

            Assert.Equal("M0", status.tag);
            var student = Assert.Single(context.reviewStudentRecords);
            Assert.Equal((1, 1, "Coach"), (student.studentId, student.displaySequence, student.coachName));
            // The first REGULAR session's date, the FINAL session's date, the date of the session
            // holding the attainment, and the attainment value itself.
            Assert.Equal((first, final, final, 7), (student.dateFirstRegularCoaching, student.dateFinalEvaluation, student.dateGoalAttainment, student.goalAttainmentProgress));
            // A new evaluation has sequence 0 until it is saved, and starts editable with one
            // blank difficulty.
            Assert.Equal((2024, 0, Access.EDIT), (context.schoolYear, context.sequence, context.access));
            Assert.Equal(1, Assert.Single(context.difficultys).sequence);
        }

        [Fact]
        public void SaveAndSubmit_KeepADraftEditableThenMakeItViewOnly()
        {
            CreateDatabase();
            SignInAsSupervisor();
            Seed(2024, 1);

            var collation = new ProgrammeEvaluationModelCollation(202401);
            var context = collation.Retrieve(out var status);
            // A successful Retrieve returns ("M0", null) as its status.
            Assert.Equal(("M0", null), status);
            Assert.Equal((202401, 1, Access.EDIT, 1), (context.id, context.sequence, context.access, context.difficultys.Count));

            context.meetingDate = new DateTime(2024, 11, 5);
            var changed = new List<string>();
            // The handler is attached after meetingDate is set, so only notifications raised by
            // Save are recorded.
            context.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            Assert.Equal("M0", collation.Save(context, false).tag);
            // Save raises a change for sequence even though the sequence is already 1.
            Assert.Contains(nameof(context.sequence), changed);
            var draft = new ProgrammeEvaluationModelCollation(202401).Retrieve(out _);
            Assert.Equal((new DateTime(2024, 11, 5), null, Access.EDIT), (draft.meetingDate, draft.submissionTime, draft.access));

            // Saving with true submits the evaluation. From then on Retrieve gives a view-only
            // context, with no difficulty rows and every discussion point hidden.
            Assert.Equal("M0", collation.Save(context, true).tag);
            var submitted = new ProgrammeEvaluationModelCollation(202401).Retrieve(out _);
            Assert.NotNull(submitted.submissionTime);
            Assert.Equal((Access.VIEW, false, false), (submitted.access, submitted.canEdit, submitted.isAddDifficultyAllowed));
            Assert.Empty(submitted.difficultys);
            Assert.DoesNotContain(true, submitted.areDiscussionPointsShown.Values);
        }

        [Fact]
        public void Delete_LeavesAMarkerSoNewEvaluationsTakeLaterSequencesUpToFourLive()
        {
            TestDatabase.CreateEmpty();
            SignInAsSupervisor();
            Seed(2024, 1);
            Seed(2024, 2);
            Seed(2024, 3);
            // A student key, and below it detail, student and recovery rows, are all tied to
            // evaluation 202403 so the test can check that the deletion clears them. The key
            // sequence 1202403 is 1000000 + 202403.
            Session.studentKeys[(7, 1202403)] = new byte[32];
            using (var database = TestDatabase.Open())
            {
                database.GetCollection<ProgrammeDifficulty>().Insert(new ProgrammeDifficulty { programmeEvaluationId = 202403, sequence = 1 });
                database.GetCollection<ProgrammeStudent>().Insert(new ProgrammeStudent { programmeEvaluationId = 202403, studentId = 7 });
                database.GetCollection<UserRecovery>().Insert(new UserRecovery { userId = 1000, sequence = 1202403, supervisorId = 100 });
                database.GetCollection<StudentRecovery>().Insert(new StudentRecovery { studentId = 7, sequence = 1202403, userId = 100 });
            }
            // The summary is read before the deletions and updated with Remove, as a screen
            // holding it would be.
            var summary = ProgrammeEvaluationModelCollation.RetrieveSummary(out _);

            Assert.Equal("M0", new ProgrammeEvaluationModelCollation(202402).Delete().tag);
            summary.Remove(202402);
            Assert.Equal("M0", new ProgrammeEvaluationModelCollation(202403).Delete().tag);
            summary.Remove(202403);

            Assert.Equal(new[] { (202401, 1) }, summary.programmeEvaluationBriefs[2024].Select(b => (b.id, b.displaySequence)));
            using (var database = TestDatabase.Open())
            {
                var marker = database.GetCollection<ProgrammeEvaluation>().FindById(202403);
                // The deleted evaluation's row stays as a marker with isDeleted set, keeping its
                // year and sequence.
                Assert.Equal((2024, 3, true), (marker.schoolYear, marker.sequence, marker.isDeleted));
                Assert.Equal(0, database.GetCollection<ProgrammeDifficulty>().Count());
                Assert.Equal(0, database.GetCollection<ProgrammeStudent>().Count());
                Assert.Equal(0, database.GetCollection<UserRecovery>().Count());
                Assert.Equal(0, database.GetCollection<StudentRecovery>().Count());
            }
            // Only the two keys of the remaining evaluation 202401 are left in the session.
            Assert.Equal(new[] { (1000, 1202401), (1000, 2202401) }, Session.userKeys.Keys.Select(k => (k.id, k.sequence)));
            Assert.Empty(Session.studentKeys);

            // New evaluations start after the highest stored sequence, including the marker 3, so
            // they take 4, 5 and 6. The fourth call would make five live evaluations and is
            // refused with F001.
            Assert.Equal("M0", SaveNew(2024).Item1);
            Assert.Equal("M0", SaveNew(2024).Item1);
            Assert.Equal("M0", SaveNew(2024).Item1);
            Assert.Equal("F001", SaveNew(2024).Item1);
            using (var database = TestDatabase.Open())
                Assert.Equal(new[] { 1, 4, 5, 6 }, database.GetCollection<ProgrammeEvaluation>().Find(e => !e.isDeleted).Select(e => e.sequence).OrderBy(s => s));
        }

        [Fact]
        public void Difficulties_AddAndRemoveByTemporaryIdKeepTheRowsNumberedUpToTen()
        {
            var context = new ProgrammeEvaluationContext();
            // A new context already holds one difficulty with temporary id int.MinValue, so three
            // adds give ids MinValue+1 to MinValue+3.
            for (var i = 0; i < 3; i++) context.addDifficulty.Execute(null);

            // After MinValue+1 is removed, the rows are renumbered 1 to 3. The next add takes
            // MinValue+4 with sequence 4, so temporary ids are never reused while sequences stay
            // contiguous.
            context.RemoveDifficulty(int.MinValue + 1);
            context.addDifficulty.Execute(null);

            Assert.Equal(new[] { (int.MinValue, 1), (int.MinValue + 2, 2), (int.MinValue + 3, 3), (int.MinValue + 4, 4) }, context.difficultys.Select(d => (d.temporaryId, d.sequence)));
            while (context.isAddDifficultyAllowed) context.addDifficulty.Execute(null);
            Assert.Equal(10, context.difficultys.Count);
            context.RemoveDifficulty(int.MinValue);
            // With 9 rows adding would be allowed by count, but LOCK access forbids it.
            context.access = Access.LOCK;
            Assert.False(context.isAddDifficultyAllowed);
        }

        [Fact]
        public void TransformAsReport_PairsStudentsWithDifficultiesRowByRowEvenForAnUndatedForm()
        {
            var context = new ProgrammeEvaluationContext
            {
                schoolYear = 2024,
                presentPerson = "A\r\nB",
                reviewStudentRecords = new[] { new ReviewStudentRecord { studentId = 5, progress = "p" }, new ReviewStudentRecord { studentId = 6 }, new ReviewStudentRecord { studentId = 8 } },
            };
            // The context's initial difficulty row gets text, and the added second row gets only a
            // solution.
            context.difficultys[0].difficulty = "d1";
            context.addDifficulty.Execute(null);
            context.difficultys[1].solution = "s\r\n2";
            // The previous value is kept so the finally block can restore it. Setting it back to
            // null removes the variable.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Hong_Kong");
            // ClearCachedData makes TimeZoneInfo.Local read the new TZ, so any conversion to local
            // time runs in a fixed zone whatever the machine's setting.
            TimeZoneInfo.ClearCachedData();
            try
            {
                var records = ProgrammeEvaluationModelCollation.TransformAsReport(context);

                // Students pair with difficulties row by row. The third student has no third
                // difficulty, so it repeats the last one, id 2.
                Assert.Equal(new[] { (1, 5, 1), (2, 6, 2), (3, 8, 2) }, records.Select(r => (r.sequence, r.studentId, r.difficultyId)));
                Assert.Equal(new[] { "d1", "", "" }, records.Select(r => r.difficulty));
                // Line breaks "\r\n" are turned into "\v", in the solution here and in
                // presentPerson below.
                Assert.Equal(new[] { "", "s\v2", "s\v2" }, records.Select(r => r.solution));
                // The context has no meeting date, so every row carries default(DateTimeOffset).
                Assert.All(records, r => Assert.Equal((2024, "A\vB", default(DateTimeOffset)), (r.schoolYear, r.presentPerson, r.meetingDate)));
                Assert.Equal("p", records[0].progress);

                // With no students and no difficulties the report still has one row, with student
                // and difficulty ids of 0.
                var empty = Assert.Single(ProgrammeEvaluationModelCollation.TransformAsReport(new ProgrammeEvaluationContext { reviewStudentRecords = new ReviewStudentRecord[0], difficultys = new() }));
                Assert.Equal((0, 0), (empty.studentId, empty.difficultyId));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void MeetingDateError_GivesE505WithoutADateAndE506ForAFutureOne()
        {
            string[] Codes(DateTime? meetingDate)
            {
                var context = new ProgrammeEvaluationContext { meetingDate = meetingDate };
                var results = new List<ValidationResult>();
                // Validates the meetingDateError property with its own current value.
                Validator.TryValidateProperty(context.meetingDateError, new ValidationContext(context) { MemberName = nameof(context.meetingDateError) }, results);
                return results.Select(r => r.ErrorMessage).ToArray();
            }

            Assert.Equal(new[] { "E505" }, Codes(null));
            Assert.Equal(new[] { "E506" }, Codes(DateTime.Today.AddDays(1)));
            // Today is accepted, so only a date after today counts as in the future.
            Assert.Empty(Codes(DateTime.Today));
        }
    }
}
