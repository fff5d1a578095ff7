/*
 * Exercises the student models against a fresh or shipped test database, with the signed-in user,
 * the student briefs and the student keys placed straight into the static Session first. Each test
 * seeds rows and calls one model: the creation form, a status update, deletion, the profile
 * overview or the questionnaire export. It then checks both what the call returned and what it
 * left in the database and in Session. Encrypted fields are written as raw byte arrays.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using ECOPES.Entity;
using ECOPES.Model.Rubric;
using ECOPES.Model.Student;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Rubric;
using ECOPES.Record.Student;
using ECOPES.Record.Users;
using Xunit;

namespace ECOPES.Tests
{
    public class StudentTests
    {
        /// <summary>
        /// The user goes in at key 0 of Session.userBriefs, which is where the form below gets its
        /// coach id and the name "Me". The student briefs are replaced by the given ones, keyed by
        /// id, so two briefs with the same id would make ToDictionary throw.
        /// </summary>
        static void SignIn(int userId, params StudentBrief[] students)
        {
            Session.userBriefs = new() { [0] = new UserBrief { id = userId, name = "Me" } };
            Session.studentBriefs = students.ToDictionary(s => s.id);
        }

        /// <summary>
        /// A stored active student of coach 1001 for school year 2025, with two bytes of encrypted
        /// name and a 48-byte initial vector, so the tests can check that these values survive a
        /// status change unchanged.
        /// </summary>
        static StudentDetail Student(int id) => new() { id = id, coachId = 1001, studentName_aes = new byte[] { 1, 2 }, aesInitialVector = new byte[48], schoolYear = 2025, status = Status.ACTIVE };

        [Fact]
        public void CreateStudentRecord_RulesAsScreen21ValidatesThem()
        {
            var record = new CreateStudentRecord();
            // Validates one property the way a form would. ValidationContext needs the record
            // instance, MemberName picks which property's attributes apply, and the first error
            // message is returned, or null when the value is valid.
            string Code(string property, string value)
            {
                var results = new List<ValidationResult>();
                Validator.TryValidateProperty(value, new ValidationContext(record) { MemberName = property }, results);
                return results.FirstOrDefault()?.ErrorMessage;
            }

            // Names of length 0, 1 and 41 are rejected, while two Latin letters and three Chinese
            // characters pass.
            Assert.Equal(new[] { "E201", "E201", "E201", null, null }, new[] { "", "A", new string('a', 41), "Ab", "陳大文" }.Select(v => Code(nameof(record.studentName), v)));
            // An empty class code passes, so the field may be left blank; only the longer
            // malformed value fails.
            Assert.Equal(new[] { "E202", null, null }, new[] { "4A123", "4A", "" }.Select(v => Code(nameof(record.classCode), v)));
            // A non-digit ("1a") and five digits are rejected, while two digits and an empty value
            // pass.
            Assert.Equal(new[] { "E203", "E203", null, null }, new[] { "1a", "12345", "12", "" }.Select(v => Code(nameof(record.classNumber), v)));
        }

        [Fact]
        public void CreateAndEdit_LoadTheFormForTheSignedInCoachOrTheStoredStudent()
        {
            TestDatabase.CreateEmpty();
            var created = new DateTime(2025, 9, 1);
            // Student 5 is stored with empty encrypted fields and a known creation time, so the
            // values on the edit form can be matched exactly.
            using (var database = TestDatabase.Open())
                database.GetCollection<StudentDetail>().Insert(new StudentDetail { id = 5, coachId = 1001, studentName_aes = new byte[0], classCode_aes = new byte[0], classNumber_aes = new byte[0], aesInitialVector = new byte[0], creationTime = created, status = Status.ACTIVE });
            SignIn(1001);
            // The key for student 5 under sequence 1 has to be present for the stored student to
            // load; once it is cleared below, the same call returns F012.
            Session.studentKeys = new() { [(5, 1)] = new byte[32] };

            // Id 0 asks for a blank form for a new student, filled with the signed-in coach's id
            // and name, while id 5 loads the stored student.
            var form = new StudentModelCollation(0).RetrieveCreateStudentRecord(out var createStatus);
            var edit = new StudentModelCollation(5).RetrieveCreateStudentRecord(out var editStatus);
            Session.studentKeys.Clear();
            new StudentModelCollation(5).RetrieveCreateStudentRecord(out var noKeyStatus);
            // Id 6 is not stored, which gives E0 and not the missing-key status.
            new StudentModelCollation(6).RetrieveCreateStudentRecord(out var unknownStatus);

            Assert.Equal(("M0", 0, 1001, "Me"), (createStatus.Item1, form.id, form.coachId, form.coachName));
            Assert.Equal(("M0", 5, 1001, "Me", created, ""), (editStatus.Item1, edit.id, edit.coachId, edit.coachName, edit.creationTime, edit.studentName));
            Assert.Equal(("F012", "E0"), (noKeyStatus.Item1, unknownStatus.Item1));
        }

        [Fact]
        public void UpdateStatus_MarksForDeletionAndRestores()
        {
            TestDatabase.CreateEmpty();
            using (var database = TestDatabase.Open()) database.GetCollection<StudentDetail>().Insert(Student(5));
            // The brief must also be in Session, because UpdateStatus changes its status as well
            // as the stored row.
            SignIn(1001, new StudentBrief { id = 5, coachId = 1001, studentName = "S", status = Status.ACTIVE });

            // Only the status may change; the coach, the school year and the encrypted name bytes
            // are checked below to be as they were.
            Assert.Equal("M0", StudentDetailModel.UpdateStatus(5, Status.PENDING_DELETED).Item1);
            using (var database = TestDatabase.Open())
            {
                var stored = database.GetCollection<StudentDetail>().FindById(5);
                Assert.Equal((Status.PENDING_DELETED, 1001, 2025), (stored.status, stored.coachId, stored.schoolYear));
                Assert.Equal(new byte[] { 1, 2 }, stored.studentName_aes);
            }
            Assert.Equal(Status.PENDING_DELETED, Session.studentBriefs[5].status);

            // Setting ACTIVE again restores both the row and the brief, so marking for deletion
            // can be undone.
            Assert.Equal("M0", StudentDetailModel.UpdateStatus(5, Status.ACTIVE).Item1);
            using (var database = TestDatabase.Open()) Assert.Equal(Status.ACTIVE, database.GetCollection<StudentDetail>().FindById(5).status);
            Assert.Equal(Status.ACTIVE, Session.studentBriefs[5].status);
        }

        [Fact]
        public void Delete_RemovesTheStudentsRowsFromEachCollectionAndLeavesThePlaceholder()
        {
            TestDatabase.CreateEmpty();
            using (var database = TestDatabase.Open())
            {
                // Students 5 and 6 each get one row in the student table and in eleven other
                // collections, so deleting 5 can be checked to leave exactly student 6's row in
                // every one.
                foreach (int id in new[] { 5, 6 })
                {
                    database.GetCollection<StudentDetail>().Insert(Student(id));
                    database.GetCollection<StudentRecovery>().Insert(new StudentRecovery { studentId = id, sequence = 1, userId = 1001 });
                    database.GetCollection<StudentRubric>().Insert(new StudentRubric { id = id });
                    database.GetCollection<StudentRubricQuestionnaire>().Insert(new StudentRubricQuestionnaire { studentId = id, areaOfConcernId = 1 });
                    database.GetCollection<StudentRubricQuestion>().Insert(new StudentRubricQuestion { studentId = id, areaOfConcernId = 1, executiveSkillId = 1, questionNumber = 1 });
                    database.GetCollection<CoachingGoalSetting>().Insert(new CoachingGoalSetting { id = id });
                    database.GetCollection<CoachingSmallGoal>().Insert(new CoachingSmallGoal { studentId = id, smallGoalId = 1 });
                    database.GetCollection<CoachingSession>().Insert(new CoachingSession { studentId = id, sessionId = 1 });
                    database.GetCollection<CoachingPlan>().Insert(new CoachingPlan { studentId = id, sessionId = 1, smallGoalId = 1 });
                    database.GetCollection<CoachingEvaluation>().Insert(new CoachingEvaluation { studentId = id, sessionId = 1, smallGoalId = 1 });
                    database.GetCollection<CoachingRewardPlan>().Insert(new CoachingRewardPlan { studentId = id, sessionId = 1 });
                    database.GetCollection<ProgrammeStudent>().Insert(new ProgrammeStudent { studentId = id, programmeEvaluationId = 1 });
                }
            }
            // Signed in as user 100, with keys for student 5 under two sequences and for student 6
            // under one.
            SignIn(100, new StudentBrief { id = 5, coachId = 1001, studentName = "S" }, new StudentBrief { id = 6, coachId = 1001, studentName = "T" });
            Session.studentKeys = new() { [(5, 1)] = new byte[] { 9 }, [(5, 11)] = new byte[] { 9 }, [(6, 1)] = new byte[] { 9 } };

            Assert.Equal("M0", new StudentModelCollation(5).Delete().Item1);

            using (var database = TestDatabase.Open())
            {
                // Every collection except the student table must end with only student 6's row.
                // Rows keyed by the student's own id, such as StudentRubric and
                // CoachingGoalSetting, have no studentId field and hold that id as _id, hence the
                // fallback.
                foreach (var name in database.GetCollectionNames().Where(n => n != nameof(StudentDetail)))
                {
                    var rows = database.GetCollection(name).FindAll().ToArray();
                    Assert.Single(rows);
                    Assert.Equal(6, rows[0].TryGetValue("studentId", out var studentId) ? studentId.AsInt32 : rows[0]["_id"].AsInt32);
                }
                // All eleven collections besides the student table must still exist, so none was
                // dropped when it was emptied.
                Assert.Equal(11, database.GetCollectionNames().Count(n => n != nameof(StudentDetail)));
                // Student 5's row stays behind as a placeholder cut down to five fields, with
                // coach id 1000 and status DELETED. The ordinal sort puts _id first because '_'
                // comes before the lower-case letters.
                var placeholder = database.GetCollection(nameof(StudentDetail)).FindById(5);
                Assert.Equal(new[] { "_id", "coachId", "creationTime", "schoolYear", "status" }, placeholder.Keys.OrderBy(k => k, StringComparer.Ordinal));
                Assert.Equal((1000, "DELETED"), (placeholder["coachId"].AsInt32, placeholder["status"].AsString));
                Assert.Equal("ACTIVE", database.GetCollection(nameof(StudentDetail)).FindById(6)["status"].AsString);
            }
            // Both the brief and every key of student 5 (sequences 1 and 11) are removed from
            // Session, while student 6's remain.
            Assert.Equal(new[] { 6 }, Session.studentBriefs.Keys);
            Assert.Equal(new[] { (6, 1) }, Session.studentKeys.Keys.Select(k => (k.id, k.sequence)));
        }

        [Fact]
        public void RetrieveOverview_ReportsQuestionnaireProgressAndSessionStates()
        {
            // The shipped database supplies the areas of concern and their names; the test adds
            // answers, submissions and sessions on top of it.
            TestDatabase.CopyShipped();
            using (var database = TestDatabase.Open())
            {
                // Student 5 answers areas 1 and 2. Student 6's answer in area 3 must not make area
                // 3 non-empty for student 5.
                database.GetCollection<StudentRubricQuestion>().Insert(new[] {
                    new StudentRubricQuestion { studentId = 5, areaOfConcernId = 1, executiveSkillId = 1, questionNumber = 1, rating = 2 },
                    new StudentRubricQuestion { studentId = 5, areaOfConcernId = 2, executiveSkillId = 1, questionNumber = 1, rating = 3 },
                    new StudentRubricQuestion { studentId = 6, areaOfConcernId = 3, executiveSkillId = 1, questionNumber = 1, rating = 3 },
                });
                // Area 1 is submitted, while area 2's row carries DateTime.MinValue, which the
                // overview counts as not submitted.
                database.GetCollection<StudentRubricQuestionnaire>().Insert(new[] {
                    new StudentRubricQuestionnaire { studentId = 5, areaOfConcernId = 1, submissionTime = new DateTime(2026, 3, 1) },
                    new StudentRubricQuestionnaire { studentId = 5, areaOfConcernId = 2, submissionTime = DateTime.MinValue },
                });
                database.GetCollection<CoachingGoalSetting>().Insert(new CoachingGoalSetting { id = 5, submissionTime = new DateTime(2026, 3, 2) });
                // Two regular sessions, an interim evaluation and a final session with no
                // submission time, which leaves the final evaluation unsubmitted with session 4 as
                // its id.
                database.GetCollection<CoachingSession>().Insert(new[] {
                    new CoachingSession { studentId = 5, sessionId = 1, sessionType = SessionType.REGULAR, submissionTime = new DateTime(2026, 3, 2) },
                    new CoachingSession { studentId = 5, sessionId = 2, sessionType = SessionType.REGULAR, submissionTime = new DateTime(2026, 3, 9) },
                    new CoachingSession { studentId = 5, sessionId = 3, sessionType = SessionType.INTERIM, submissionTime = new DateTime(2026, 3, 16) },
                    new CoachingSession { studentId = 5, sessionId = 4, sessionType = SessionType.FINAL },
                });
                // Only the interim session has evaluations. The smallGoalId 0 row feeds the big
                // goal's chart, and smallGoalId 1 is the one small goal listed.
                database.GetCollection<CoachingEvaluation>().Insert(new[] {
                    new CoachingEvaluation { studentId = 5, sessionId = 3, smallGoalId = 0, attainment = 3 },
                    new CoachingEvaluation { studentId = 5, sessionId = 3, smallGoalId = 1, attainment = 4 },
                });
            }
            SignIn(1001, new StudentBrief { id = 5, coachId = 1001, studentName = "S" });

            var profile = StudentProfileModelCollection.RetrieveOverview(5, out var status);

            Assert.Equal("M0", status.Item1);
            // The overview hands back the very brief instance held in Session.
            Assert.Same(Session.studentBriefs[5], profile.studentBrief);
            var questionnaires = profile.studentRubricQuestionnaireRecords;
            // There is one questionnaire per area, 1 to 5, even for areas with no rows at all.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, questionnaires.Select(q => q.areaOfConcernId));
            Assert.Equal(new[] { true, false, false, false, false }, questionnaires.Select(q => q.hasSubmitted));
            Assert.Equal(new[] { false, false, true, true, true }, questionnaires.Select(q => q.isEmpty));
            Assert.All(questionnaires, q => Assert.False(string.IsNullOrEmpty(q.abbreviation + q.name.En + q.name.Tc)));
            // Export of the needs assessment is allowed here with one of the five areas submitted.
            Assert.True(profile.isNeedsAssessmentResultAllowExport);
            Assert.Equal((false, true), (profile.isGoalSettingEmpty, profile.isGoalSettingSubmitted));
            Assert.Equal((false, false, true, false), (profile.isRegularCoachingEmpty, profile.isInterimEvaluationEmpty, profile.isFinalEvaluationEmpty, profile.isFinalEvaluationSubmitted));
            Assert.Equal(4, profile.finalEvaluationSessionId);
            // The big goal shows 3 for the interim session and -1 for the final session, which has
            // no evaluation.
            Assert.Equal(new[] { 3, -1 }, profile.bigGoal.chartAttainments.Values);
            Assert.Equal(new[] { 1 }, profile.smallGoals.Select(g => g.smallGoalId));
        }

        [Fact]
        public void QuestionnaireExport_GridFromTheStoredAnswersAndATemplateForEachArea()
        {
            TestDatabase.CopyShipped();
            using (var database = TestDatabase.Open())
            {
                // Student 5 has two answers in area 1 (skill 1 question 1 and skill 4 question 2)
                // and one in area 2, and student 6 has one in area 1. The grid must hold only
                // student 5's answers for area 1.
                database.GetCollection<StudentRubricQuestion>().Insert(new[] {
                    new StudentRubricQuestion { studentId = 5, areaOfConcernId = 1, executiveSkillId = 1, questionNumber = 1, rating = 2, remark_aes = new byte[0] },
                    new StudentRubricQuestion { studentId = 5, areaOfConcernId = 1, executiveSkillId = 4, questionNumber = 2, rating = 1 },
                    new StudentRubricQuestion { studentId = 5, areaOfConcernId = 2, executiveSkillId = 4, questionNumber = 1, rating = 3 },
                    new StudentRubricQuestion { studentId = 6, areaOfConcernId = 1, executiveSkillId = 1, questionNumber = 2, rating = 3 },
                });
                database.GetCollection<StudentRubricQuestionnaire>().Insert(new StudentRubricQuestionnaire { studentId = 5, areaOfConcernId = 1, submissionTime = new DateTime(2026, 3, 1) });
            }
            SignIn(1001, new StudentBrief { id = 5, coachId = 1001, studentName = "Chan Tai Man" });
            Session.studentKeys = new() { [(5, 11)] = new byte[32] };
            var profile = StudentProfileModelCollection.RetrieveOverview(5, out _);
            // The first questionnaire is area 1, the one submitted above, so its submission time
            // is not null for the cast below.
            var questionnaire = profile.studentRubricQuestionnaireRecords[0];

            var answers = new StudentRubricModelCollation(5, questionnaire.areaOfConcernId).RetrieveQuestionnaireWithRemarks(out var status);
            // Each answer becomes a label and value pair named "Q" + executive skill + "." +
            // question number, so skill 4 question 2 becomes Q4.2. There is also a "Remarks n" row
            // per skill answered. Both remarks print as "---": skill 1's stored remark is an empty
            // byte array and skill 4's has none. The date is written as 01/Mar/2026.
            var grid = StudentRubricQuestionModel.Transform(2, answers, profile.studentBrief, (DateTime)questionnaire.submissionTime, "---;---");

            Assert.Equal("M0", status.Item1);
            Assert.Equal(2, grid.GetLength(1));
            // The labels become dictionary keys, so a repeated label would make ToDictionary
            // throw.
            var pairs = Enumerable.Range(0, grid.GetLength(0)).ToDictionary(i => (string)grid[i, 0], i => grid[i, 1]);
            Assert.Equal(new Dictionary<string, object> { ["studentName"] = "Chan Tai Man", ["date"] = "01/Mar/2026", ["Q1.1"] = 2, ["Q4.2"] = 1, ["Remarks 1"] = "---", ["Remarks 4"] = "---" }, pairs);
            foreach (var area in profile.studentRubricQuestionnaireRecords)
                foreach (int filterIndex in new[] { 1, 2 })
                {
                    // For each area and both filter indexes, the template path that the context
                    // resolves must exist beside the test binaries. Backslashes are turned into
                    // '/' so the check also works where that is the separator.
                    var context = new ExportContext { templatePaths = new[] { @"\.\Asset\template\{0} (Chi).xlsx", @"\.\Asset\template\{0} (Eng).xlsx" }, pathArgument = $"{area.abbreviation}. {area.name.En}", filterIndex = filterIndex };
                    Assert.True(File.Exists(AppContext.BaseDirectory + context.templatePath.Replace('\\', '/')), context.templatePath);
                }
        }
    }
}
