/*
 * Drives the needs-assessment rubric on the shipped reference data. It fills a questionnaire,
 * submits it, reopens it, averages the ratings into results and charts, applies the result filter,
 * edits the remark, and exports. Prepare copies the shipped file, adds one live student, puts that
 * student's brief and keys in the session and signs in as the coach. Fill walks the questions one
 * at a time, saving each rating. Open and Result wrap collation calls and assert that they return
 * M0. SignIn swaps only the user at Session.userBriefs[0], which is how the tests switch between
 * coach and supervisor access.
 */
using System.ComponentModel.DataAnnotations;
using ECOPES.Entity;
using ECOPES.Model.Rubric;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Common;
using ECOPES.Record.Student;
using ECOPES.Record.Users;
using OxyPlot.Series;
using Xunit;

namespace ECOPES.Tests
{
    /// <summary>
    /// Module 3 on the shipped reference data (5 areas, 11 skills with one question each). The
    /// student's keys are in the session and every remark is empty, so nothing is encrypted.
    /// </summary>
    public class RubricTests
    {
        const int STUDENT = 7, COACH = 1001, SUPERVISOR = 100;

        static void Prepare()
        {
            TestDatabase.CopyShipped();
            using (var database = TestDatabase.Open())
                database.GetCollection<StudentDetail>().Insert(new StudentDetail { id = STUDENT, coachId = COACH, status = Status.ACTIVE, studentName_aes = [], classCode_aes = [], classNumber_aes = [], aesInitialVector = [] });
            Session.studentBriefs = new() { [STUDENT] = new StudentBrief { id = STUDENT, coachId = COACH, studentName = "Chan Tai Man" } };
            // Keys for the student at slot 1 and at slots 10 to 15, all 32 bytes.
            Session.studentKeys = new() { [(STUDENT, 1)] = new byte[32] };
            for (int slot = 10; slot <= 15; slot++) Session.studentKeys[(STUDENT, slot)] = new byte[32];
            SignIn(COACH);
        }

        /// <summary>
        /// Replaces the whole dictionary, so the current user is the only brief. Its name "Me" is
        /// what the export shows as the coach name.
        /// </summary>
        static void SignIn(int userId) => Session.userBriefs = new() { [0] = new UserBrief { id = userId, name = "Me" } };

        /// <summary>
        /// Screen31: rate each question and go Next (save, then open the next id), as NextWithSave_Click does.
        /// </summary>
        static void Fill(int area, Func<int, int> ratingOfSkill)
        {
            var context = Open(area, out var collation);
            while (true)
            {
                // The rating comes from the current skill id. For skill % 4 + 1, skill 1 gets 2,
                // skill 3 gets 4 and skill 4 gets 1, which keeps every rating within 1 to 4.
                context.setRating.Execute(ratingOfSkill(context.executiveSkillId));
                Assert.Equal("M0", collation.SaveQuestion(context).Item1);
                // The loop ends after saving the final question, so every question of the area is
                // saved once.
                if (context.isFinalQuestion) return;
                // currentQuestionDisplayIndex counts from 1, so indexing the zero-based
                // allQuestionIds with it gives the next question: display index 1 reads
                // allQuestionIds[1], the second question.
                context.Update(collation.RetrieveQuestion(context.allQuestionIds[context.currentQuestionDisplayIndex], out var status));
                Assert.Equal("M0", status.Item1);
            }
        }

        static NeedsAssessmentRubricContext Open(int area, out StudentRubricModelCollation collation)
        {
            collation = new StudentRubricModelCollation(STUDENT, area);
            var context = collation.RetrieveQuestion(null, out var status);
            Assert.Equal("M0", status.Item1);
            return context;
        }

        static NeedsAssessmentResultContext Result()
        {
            // Area 0 is used for the result screen, which covers every area.
            var context = new StudentRubricModelCollation(STUDENT, 0).RetrieveResult(out var status);
            Assert.Equal("M0", status.Item1);
            return context;
        }

        [Fact]
        public void Questionnaire_IsFilledSubmittedAndReopenedByTheCoachOnly()
        {
            Prepare();
            var first = Open(1, out var collation);
            Assert.Equal((1011, 1, 11, false, Access.EDIT), (first.currentQuestionId, first.currentQuestionDisplayIndex, first.questionCount, first.isInstructionRead, first.access));
            Assert.Equal(new[] { 4, 3, 2, 1 }, first.levelAndDescriptions.Select(d => d.ratingNumber));
            Assert.NotEqual(0, first.areaOfConcern.colour);
            // Saving before any rating is set is refused with E0.
            Assert.Equal("E0", collation.SaveQuestion(first).Item1);
            Assert.Equal("M0", StudentRubricQuestionnaireModel.SetSubmissionTime(STUDENT, 1, null).Item1);

            Fill(1, skill => skill % 4 + 1);
            Assert.Equal("M0", StudentRubricQuestionnaireModel.SetSubmissionTime(STUDENT, 1, true).Item1);

            var submitted = Open(1, out collation);
            // A submitted questionnaire opens on its last question, with the instructions already
            // read and the questionnaire locked.
            Assert.Equal((1111, true, Access.LOCK), (submitted.currentQuestionId, submitted.isInstructionRead, submitted.access));
            Assert.All(submitted.executiveSkillProgresses, p => Assert.True(p.isCompleted));
            // Saving a locked question is refused with F001.
            Assert.Equal("F001", collation.SaveQuestion(submitted).Item1);
            var third = collation.RetrieveQuestion(collation.GetNextQuestionId(3), out _);
            // The rating 4 matches 3 % 4 + 1 from Fill.
            Assert.Equal((1031, 4), (third.currentQuestionId, third.rating));
            var changed = new List<string>();
            submitted.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            submitted.Update(third);
            // Update copies the question into the open context and raises a change for rating.
            Assert.Contains(nameof(submitted.rating), changed);

            SignIn(SUPERVISOR);
            Assert.Equal(Access.VIEW, Open(1, out _).access);

            SignIn(COACH);
            // Passing false reopens the submitted questionnaire, which only the coach gets to edit
            // again.
            Assert.Equal("M0", StudentRubricQuestionnaireModel.SetSubmissionTime(STUDENT, 1, false).Item1);
            var reopened = Open(1, out collation);
            Assert.Equal((Access.EDIT, true), (reopened.access, reopened.isConfirmButtonShown));
            reopened.setRating.Execute(1);
            Assert.Equal("M0", collation.SaveQuestion(reopened).Item1);
        }

        [Fact]
        public void Result_AveragesEachSkillPerAreaAndChartsTheSubmittedOnes()
        {
            Prepare();
            Fill(1, skill => skill % 4 + 1);
            StudentRubricQuestionnaireModel.SetSubmissionTime(STUDENT, 1, true);
            Fill(2, skill => 2);
            using (var database = TestDatabase.Open())
                database.GetCollection<StudentRubricQuestion>().Insert(new StudentRubricQuestion { studentId = STUDENT, areaOfConcernId = 1, executiveSkillId = 2, questionNumber = 2, rating = 4, remark_aes = [], aesInitialVector = [] });

            var result = Result();

            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, result.questionnaireRatings.Select(r => r.areaOfConcernId));
            // All five areas have result rows, but only the submitted area 1 is shown.
            Assert.Equal(new[] { 1 }, result.shownQuestionnaires.Select(r => r.areaOfConcernId));
            var learning = result.questionnaireRatings[0].ratings;
            Assert.Equal(Enumerable.Range(1, 11), learning.Select(r => r.executiveSkillId));
            // Skill 2 averages Fill's 3 and the inserted 4: (3 + 4) / 2 = 3.5.
            Assert.Equal(3.5, learning[1].rating);
            // Area 2 is averaged even though it was not submitted; area 3 has no answers and gives
            // no ratings.
            Assert.Equal(2.0, result.questionnaireRatings[1].ratings[10].rating);
            Assert.Empty(result.questionnaireRatings[2].ratings);

            var bars = (BarSeries)result.plotModel.Series.Single();
            // One bar series for the shown area, whose values are the averages in skill order.
            Assert.Equal(learning.Select(r => r.rating), bars.Items.Select(i => i.Value));
            Assert.Equal(OxyPlot.OxyColor.FromUInt32(0xFF4E79A7), bars.FillColor);
            ((OxyPlot.IPlotModel)result.plotModel).Update(true);
            Assert.Equal(11, result.executiveSkillViewers.Length);
            Assert.Equal(new[] { 4, 3, 2, 1 }, result.levelViewers.Select(l => l.id));
        }

        [Fact]
        public void Filter_NeedsOneShownAreaAndChartsOnlyTheConfirmedOnes()
        {
            Prepare();
            Fill(1, skill => 3);
            StudentRubricQuestionnaireModel.SetSubmissionTime(STUDENT, 1, true);
            Fill(2, skill => 2);
            StudentRubricQuestionnaireModel.SetSubmissionTime(STUDENT, 2, true);
            var result = Result();
            // Passes runs the validators on pendingSelectionsCount with its current value.
            bool Passes() => Validator.TryValidateProperty(result.pendingSelectionsCount, new ValidationContext(result) { MemberName = nameof(result.pendingSelectionsCount) }, new List<ValidationResult>());

            Assert.True(result.isFilterEnabled);
            Assert.Equal(2, result.plotModel.Series.Count);
            foreach (var shown in result.shownQuestionnaires) shown.isToSelect = false;
            // With every shown area unticked, the pending selection fails validation.
            Assert.False(Passes());
            // After UpdateSelection(false) the count validates again.
            result.UpdateSelection(false);
            Assert.True(Passes());

            result.questionnaireRatings[0].isToSelect = false;
            result.UpdateSelection(true);
            // Area 1 is unticked and applied, so the single remaining series is area 2, whose
            // ratings are all 2.
            Assert.Equal(new[] { 2.0 }, ((BarSeries)result.plotModel.Series.Single()).Items.Select(i => i.Value).Distinct());
        }

        [Fact]
        public void Remark_TheCoachEditsAndKeepsItASupervisorOnlyViews()
        {
            Prepare();
            Fill(1, skill => 3);
            StudentRubricQuestionnaireModel.SetSubmissionTime(STUDENT, 1, true);
            var result = Result();
            // After submission the coach can edit the remark at once.
            Assert.Equal((Access.EDIT, true), (result.access, result.isEditing));

            Assert.Equal("M0", new StudentRubricModelCollation(STUDENT, 0).SaveRemark(result).Item1);
            // Confirming locks the remark, and a fresh Result reads it as LOCK.
            result.ConfirmRemark();
            Assert.True(result.isLocked);
            Assert.Equal(Access.LOCK, Result().access);

            result.remark = "Needs support in class";
            result.ConfirmRemark();
            // Setting and confirming the remark again keeps the new text.
            Assert.Equal("Needs support in class", result.remark);

            SignIn(SUPERVISOR);
            // A supervisor may never edit the remark.
            Assert.False(Result().isEditAllowed);
        }

        [Fact]
        public void Exports_ReportNamesFollowTheChosenTemplateAndTheGridHasTheTemplatesKeys()
        {
            Prepare();
            Fill(1, skill => skill % 4 + 1);
            StudentRubricQuestionnaireModel.SetSubmissionTime(STUDENT, 1, true);
            var result = Result();
            result.remark = "R";

            // Template 1 gives the Chinese area names and template 2 the English ones.
            var chinese = StudentRubricQuestionnaireModel.Transform(result, 1);
            var english = StudentRubricQuestionnaireModel.Transform(result, 2);
            Assert.Equal(("學習", "Learning"), (chinese[0].areaOfConcernName, english[0].areaOfConcernName));
            // Area 1 is complete and area 2 is not. Ratings are floats: skill 1 gives 2 and skill
            // 3 gives 4 (3 % 4 + 1). The coach name "Me" comes from SignIn.
            Assert.Equal((true, false, 2f, 4f, "R", "Me"), (chinese[0].hasCompleted, chinese[1].hasCompleted, chinese[0].rating1, chinese[0].rating3, chinese[0].remark, chinese[0].coachName));

            var records = new StudentRubricModelCollation(STUDENT, 1).RetrieveQuestionnaireWithRemarks(out var status);
            Assert.Equal("M0", status.Item1);
            var submissionTime = StudentRubricQuestionnaireModel.GetSubmissionTime(result.questionnaireRatings, 1);
            var grid = StudentRubricQuestionModel.Transform(1, records, result.studentBrief, submissionTime);
            // The grid has keys in column 0 and values in column 1. ToDictionary throws on a
            // repeated key, so this also checks that every key is unique.
            var rows = Enumerable.Range(0, grid.GetLength(0)).ToDictionary(i => (string)grid[i, 0], i => grid[i, 1]);

            // Besides studentName and date, there is one answer key and one remark key for each of
            // the 11 skills.
            var keys = new[] { "studentName", "date" }.Concat(Enumerable.Range(1, 11).Select(s => $"Q{s}.1")).Concat(Enumerable.Range(1, 11).Select(s => $"Remarks {s}"));
            Assert.Equal(keys.OrderBy(k => k), rows.Keys.OrderBy(k => k));
            // Skill 1's answer is 2, and an empty remark is exported as "---".
            Assert.Equal(("Chan Tai Man", 2, "---"), (rows["studentName"], rows["Q1.1"], rows["Remarks 1"]));
            // The date is written as two-digit day, three-letter month and four-digit year,
            // separated by slashes.
            Assert.Matches(@"^\d\d/[A-Z][a-z]{2}/\d{4}$", (string)rows["date"]);
        }
    }
}
