/*
 * Loads, decrypts and saves one student's needs-assessment rubric answers and remark, working
 * through batches of repository commands whose result sets are read back by position. The
 * per-student key lives in the studentKey field and in Session.studentKeys under the pair
 * (studentId, SEQUENCE). The first save creates that key, together with recovery records, when
 * neither place holds one yet. RetrieveQuestion with a null questionId loads the sorted question
 * ids and executive skills into fields. Later calls that pass a questionId, and GetNextQuestionId,
 * read those fields, so that first call has to come before them.
 */
#nullable enable
using ECOPES.Entity;
using ECOPES.Model.Utility;
using ECOPES.Record.Rubric;
using ECOPES.Repository;
using ECOPES.Model.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using ECOPES.Record._ViewModel;
using ECOPES.Record;
using ECOPES.Engine.Encryption;
using System.Collections.ObjectModel;
using ECOPES.Model.Users;
using ECOPES.Record.Common;
using ECOPES.Model.Student;

namespace ECOPES.Model.Rubric
{
    public class StudentRubricModelCollation
    {
        /// <summary>
        /// Only these five properties are copied from the context into the StudentQuestionRecord
        /// that SaveQuestion stores.
        /// </summary>
        static readonly string[] PROPERTY_NAMES = [
            nameof(StudentQuestionRecord.areaOfConcernId),
            nameof(StudentQuestionRecord.executiveSkillId),
            nameof(StudentQuestionRecord.questionNumber),
            nameof(StudentQuestionRecord.rating),
            nameof(StudentQuestionRecord.remark)
        ];

        readonly int studentId;

        readonly int areaOfConcernId;

        /// <summary>
        /// Stays null until RetrieveQuestion runs with a null questionId; after that it holds the
        /// ids in ascending order.
        /// </summary>
        ReadOnlyCollection<int>? allQuestionIds = null;

        RubricExecutiveSkill[]? executiveSkills;

        /// <summary>
        /// Null means no key is cached for this slot, and the next SaveQuestion or SaveRemark then
        /// tries to generate one.
        /// </summary>
        byte[]? studentKey;

        /// <summary>
        /// Picks the key slot: a positive area id gives KEY_SEQUENCE_BASE plus that id (area 3
        /// gives base + 3), so each area has its own key, while zero or a negative id uses
        /// StudentRubric.KEY_SEQUENCE.
        /// </summary>
        int SEQUENCE
        {
            get => areaOfConcernId > 0 ? StudentRubricQuestion.KEY_SEQUENCE_BASE + areaOfConcernId : StudentRubric.KEY_SEQUENCE;
        }

        public StudentRubricModelCollation(int studentId, int areaOfConcernId)
        {
            this.studentId = studentId;
            this.areaOfConcernId = areaOfConcernId;

            var key = (studentId, SEQUENCE);
            // The cached key goes through Shorten, and the result replaces the session entry, so
            // the field and the session hold the same value from here on.
            if (Session.studentKeys.ContainsKey(key))
            {
                Session.studentKeys[key].Shorten(out studentKey);
                Session.studentKeys[key] = studentKey;
            }
        }

        /// <summary>
        /// Builds one batch of commands that share lists: questionSource links the question-text
        /// select to the student-answer select, so the commands must stay in this order.
        /// </summary>
        public NeedsAssessmentRubricContext? RetrieveQuestion(int? questionId, out (string code, string message) status)
        {
            var offset = 0;
            List<object> completedQuestionIdSource = [], questionIdSource = [], questionSource = [];
            var commands = new List<Command>(8) {
                RubricFormattedTextModel.EnquireQuestionSetCommand(areaOfConcernId, questionIdSource),
                StudentRubricQuestionModel.EnquireProgressCommand(studentId, areaOfConcernId, completedQuestionIdSource),
                RubricFormattedTextModel.SelectCommand(StudentRubricQuestionModel.GetNextQuestionId(questionIdSource, completedQuestionIdSource, questionId), questionSource),
                StudentRubricQuestionModel.SelectCommand(studentId, questionSource),
                StudentRubricQuestionnaireModel.SelectCommand(studentId, areaOfConcernId),
                RubricAreaOfConcernModel.SelectCommand(areaOfConcernId),
                RubricExecutiveSkillModel.SelectCommand(),
                RubricLevelModel.SelectCommand(),
            };
            // With a questionId, the area, skill and level selects (indices 5 to 7) and then the
            // question-set select (index 0) are removed. The four commands left move down one
            // place, so an offset of -1 maps, for example, resultSets[1 + offset] to index 0.
            if (questionId != null)
            {
                commands.RemoveRange(5, 3);
                commands.RemoveRange(0, 1);
                offset = -1;
            }
            RepositoryAgent repositoryAgent = new(commands);
            status = repositoryAgent.Execute();
            if (!status.IsSuccess()) return null;
            var resultSets = repositoryAgent.resultSets;

            var studentQuestionRecords = new StudentRubricQuestionModel().SupplyData(resultSets[3 + offset]).Decrypt(studentKey!);
            // A null result from Decrypt is reported as F012, and nothing is returned.
            if (studentQuestionRecords == null)
            {
                status = ("F012", null)!;
                return null;
            }
            // At most one answer is expected; when there is none, rating falls back to 0 and
            // remark to "".
            var studentQuestionRecord = studentQuestionRecords.SingleOrDefault();
            var rating = studentQuestionRecord?.rating ?? 0;
            var completedQuestionIds = new BasicModel().SupplyData(resultSets[1 + offset]).intValues.ToHashSet();
            var questionnaire = new StudentRubricQuestionnaireModel().SupplyData(resultSets[4 + offset]).datum;
            var (question, ratingDescriptions) = new RubricFormattedTextModel().SupplyData(resultSets[2 + offset]).RetrieveAsDescriptions(rating);

            var needsAssessmentRubricContext = new NeedsAssessmentRubricContext()
            {
                submissionTime = questionnaire?.submissionTime,
                rating = rating,
                remark = studentQuestionRecord?.remark ?? "",
                question = question,
                ratingDescriptions = ratingDescriptions,
                currentQuestionId = RubricFormattedTextModel.GetQuestionId(question.Values.First()[0].id)
            };

            // A navigation call returns here early and builds progress from the allQuestionIds and
            // executiveSkills left by the earlier full load.
            if (questionId != null)
            {
                needsAssessmentRubricContext.executiveSkillProgresses = StudentRubricQuestionModel.GenerateExecutiveSkillProgresses(allQuestionIds, completedQuestionIds, executiveSkills);
                return needsAssessmentRubricContext;
            }

            // Sorted in ascending order so that GetNextQuestionId can scan for the first id above
            // a bound.
            allQuestionIds = new ReadOnlyCollection<int>([.. new BasicModel().SupplyData(resultSets[0]).intValues.OrderBy(d => d)]);

            var areaOfConcern = new RubricAreaOfConcernModel().SupplyData(resultSets[5]).RetrieveAsViewers().Single();

            executiveSkills = new RubricExecutiveSkillModel().SupplyData(resultSets[6]).data;
            var levels = new RubricLevelModel().SupplyData(resultSets[7]).RetrieveAsViewers();

            needsAssessmentRubricContext.allQuestionIds = allQuestionIds;
            needsAssessmentRubricContext.areaOfConcern = areaOfConcern;
            needsAssessmentRubricContext.executiveSkillProgresses = null;
            needsAssessmentRubricContext.levels = levels;
            needsAssessmentRubricContext.studentBrief = Session.studentBriefs[studentId];
            needsAssessmentRubricContext.isCoach = SupervisorModel.IsCoach(Session.currentUserId);
            needsAssessmentRubricContext.isInstructionRead = questionnaire?.isInstructionRead ?? false;

            needsAssessmentRubricContext.executiveSkillProgresses = StudentRubricQuestionModel.GenerateExecutiveSkillProgresses(allQuestionIds, completedQuestionIds, executiveSkills);

            return needsAssessmentRubricContext;
        }

        /// <summary>
        /// Stores one answer and, on the last question when withSubmission is true, also marks the
        /// questionnaire as submitted, all in one batch.
        /// </summary>
        public (string code, string message) SaveQuestion(NeedsAssessmentRubricContext needsAssessmentRubricContext, bool withSubmission = false)
        {
            var studentQuestionRecord = needsAssessmentRubricContext.CopyPropertiesTo(new StudentQuestionRecord() { studentId = studentId }, PROPERTY_NAMES);

            // A rating of 0 means no answer was chosen, so the method returns ERROR before any key
            // generation or database work.
            if (studentQuestionRecord.rating == 0)
            {
                return StatusExtension.ERROR;
            }

            // This throws unless the key already exists or the answer belongs to display index 1.
            var studentRecoverys = GenerateStudentKeyWhenNeeded(needsAssessmentRubricContext.currentQuestionDisplayIndex, out byte[]? pendingStudentKey);

            var studentRubricQuestion = new StudentRubricQuestionModel().GenerateSingle(studentQuestionRecord, studentKey ?? pendingStudentKey!);
            // The last question is the one whose display index equals questionCount; for example,
            // question 12 of 12.
            var isLastQuestion = needsAssessmentRubricContext.currentQuestionDisplayIndex == needsAssessmentRubricContext.questionCount;
            List<object> questionnaireSource = [];
            // The questionnaire select fills questionnaireSource, and the question upsert depends on it, so
            // those two commands must keep this order.
            List<Command> commands = new(4) {
                StudentRubricQuestionnaireModel.SelectCommand(studentId, areaOfConcernId, questionnaireSource),
                StudentRubricQuestionModel.UpsertCommand(studentRubricQuestion, questionnaireSource)
            };
            // Recovery records for a newly generated key go into the same batch as the answer that
            // was encrypted with it.
            if (studentRecoverys != null)
            {
                commands.AddRange(StudentRecoveryModel.UpsertCommands(studentRecoverys));
            }
            if (isLastQuestion && withSubmission)
            {
                commands.Add(StudentRubricQuestionnaireModel.UpsertCommand(studentId, studentQuestionRecord.areaOfConcernId, true));
            }
            var repositoryAgent = new RepositoryAgent(commands);
            var status = repositoryAgent.Execute(false);
            if (!status.IsSuccess()) return status;
            // The new key is kept in the field and in the session only after the batch succeeds,
            // so a failed save leaves no cached key without stored recovery records.
            if (pendingStudentKey != null)
            {
                studentKey = pendingStudentKey;
                Session.studentKeys[(studentId, SEQUENCE)] = pendingStudentKey;
            }
            return status;
        }

        /// <summary>
        /// Runs seven selects, and each resultSets index below matches the command at that position
        /// in this list.
        /// </summary>
        public NeedsAssessmentResultContext? RetrieveResult(out (string code, string message) status)
        {
            RepositoryAgent repositoryAgent = new([
                StudentRubricModel.SelectCommand(studentId),
                StudentRubricQuestionnaireModel.SelectCommand(studentId),
                StudentRubricQuestionModel.EnquireRatingCommand(studentId),
                StudentDetailModel.SelectCommand(studentId),
                RubricAreaOfConcernModel.SelectCommand(),
                RubricExecutiveSkillModel.SelectCommand(),
                RubricLevelModel.SelectCommand()
            ]);
            status = repositoryAgent.Execute();
            if (!status.IsSuccess()) return null;
            var resultSets = repositoryAgent.resultSets;

            var studentRecord = new StudentRubricModel().SupplyData(resultSets[0]).Retrieve(studentKey);

            var studentDetailRecord = new StudentDetailModel().SupplyData(resultSets[3]).RetrieveSingle();

            // A missing or undecryptable rubric record, or a missing detail record, is reported as
            // F012.
            if (studentRecord == null || studentDetailRecord == null)
            {
                status = ("F012", null)!;
                return null;
            }

            var studentQuestionnaireRatingRecords = new RubricAreaOfConcernModel().SupplyData(resultSets[4]).RetrieveAsQuestionnaireRatings();

            var executiveSkillViewers = new RubricExecutiveSkillModel().SupplyData(resultSets[5]).RetrieveAsViewers();

            var levelViewers = new RubricLevelModel().SupplyData(resultSets[6]).RetrieveAsViewers();

            var studentRubricQuestionnaires = new StudentRubricQuestionnaireModel().SupplyData(resultSets[1]).data;

            var studentExecutiveSkillRatingRecords = resultSets[2].Cast<StudentExecutiveSkillRatingRecord>().ToArray();

            var questionnaireRatingRecords = RetrieveExecutiveSkillRating(studentQuestionnaireRatingRecords, studentRubricQuestionnaires, studentExecutiveSkillRatingRecords);

            // A stored remark, even an empty one, counts as present and so locks the result for a
            // coach.
            var hasRemark = studentRecord.remark != null;

            // A coach gets LOCK when a remark exists and EDIT otherwise; every other user gets
            // VIEW.
            NeedsAssessmentResultContext needsAssessmentResultContext = new()
            {
                studentBrief = Session.studentBriefs[studentId],

                executiveSkillViewers = executiveSkillViewers,
                levelViewers = levelViewers,

                questionnaireRatings = questionnaireRatingRecords,

                remark = studentRecord.remark ?? "",

                plotModel = ToBarSeries(questionnaireRatingRecords),

                classCode = studentDetailRecord.classCode,
                classNumber = studentDetailRecord.classNumber,

                access = SupervisorModel.IsCoach(Session.currentUserId) ? hasRemark ? Access.LOCK : Access.EDIT : Access.VIEW
            };

            return needsAssessmentResultContext;
        }

        /// <summary>
        /// Reads this area's stored answers and decrypts them with the cached key; a null result
        /// from Decrypt is reported as F012.
        /// </summary>
        public StudentQuestionRecord[]? RetrieveQuestionnaireWithRemarks(out (string code, string message) status)
        {
            var studentRubricQuestions = RepositoryAgent.Read<StudentRubricQuestion>(StudentRubricQuestionModel.SelectCommand(studentId, areaOfConcernId), out status);
            if (!status.IsSuccess()) return null;

            var studentQuestionRecords = new StudentRubricQuestionModel().SupplyData(studentRubricQuestions).Decrypt(studentKey!);
            if (studentQuestionRecords == null)
            {
                status = ("F012", null)!;
                return null;
            }

            return studentQuestionRecords;
        }

        /// <summary>
        /// Saves the remark encrypted with this instance's key, generating that key on first use
        /// just as SaveQuestion does.
        /// </summary>
        public (string code, string message) SaveRemark(NeedsAssessmentResultContext needsAssessmentResultContext)
        {
            // Display index 1 is passed so that the first-question check in key generation always
            // lets a remark through.
            var studentRecoverys = GenerateStudentKeyWhenNeeded(1, out byte[]? pendingStudentKey);

            var studentRecord = new StudentRecord() { id = needsAssessmentResultContext.studentBrief.id, remark = needsAssessmentResultContext.pendingRemark };

            var studentRubric = new StudentRubricModel().GenerateSingle(studentRecord, studentKey ?? pendingStudentKey!);
            List<Command> commands = new(3) { StudentRubricModel.UpsertCommand(studentRubric) };
            if (studentRecoverys != null)
            {
                commands.AddRange(StudentRecoveryModel.UpsertCommands(studentRecoverys));
            }
            var repositoryAgent = new RepositoryAgent(commands);
            var status = repositoryAgent.Execute(false);
            if (!status.IsSuccess()) return status;

            if (pendingStudentKey != null)
            {
                studentKey = pendingStudentKey;
                Session.studentKeys[(studentId, SEQUENCE)] = pendingStudentKey;
            }

            return status;
        }

        /// <summary>
        /// For each area rating record, gathers the matching questionnaire and skill ratings by
        /// area id, then returns the areas in ascending id order. submissionTime is null when no
        /// questionnaire matches, and SingleOrDefault throws if more than one matches. Each area's
        /// ratings are ordered by executive skill id.
        /// </summary>
        static StudentQuestionnaireRatingRecord[] RetrieveExecutiveSkillRating
            (StudentQuestionnaireRatingRecord[] studentQuestionnaireRatingRecords, StudentRubricQuestionnaire[] studentRubricQuestionnaires, StudentExecutiveSkillRatingRecord[] studentExecutiveSkillRatingRecords)
        {
            return studentQuestionnaireRatingRecords
                .GroupJoin(studentRubricQuestionnaires, a => a.areaOfConcernId, s => s.areaOfConcernId, (a, questionnaireGroup) => new { a, questionnaireGroup })
                .GroupJoin(studentExecutiveSkillRatingRecords, joined => joined.a.areaOfConcernId, r => r.areaOfConcernId, (joined, ratingGroup) => new { joined.a, joined.questionnaireGroup, ratingGroup })
                .OrderBy(joined => joined.a.areaOfConcernId)
                .Select(joined => joined.a.With(joined.questionnaireGroup.DefaultIfEmpty().SingleOrDefault()?.submissionTime, joined.ratingGroup?.OrderBy(r => r?.executiveSkillId ?? 0).ToArray()))
                .ToArray()
            ;
        }

        /// <summary>
        /// Builds one bar series per area whose submissionTime is later than DateTime.MinValue and
        /// which is selected. A null submissionTime compares as false, so unsubmitted areas are
        /// left out.
        /// </summary>
        public static OxyPlot.PlotModel ToBarSeries(StudentQuestionnaireRatingRecord[] studentQuestionnaireRatingRecords) =>
            Extension.ChartHelper.PlotHelper.BarChartVertical
            (
                [.. studentQuestionnaireRatingRecords
                .Where(s => s.submissionTime > DateTime.MinValue && s.isSelected)
                .Select(s => Extension.ChartHelper.PlotHelper.AsBarSeries([.. s.ratings.Select(r => r.rating)], s.colour))],
                0, 4, 1
            );

        /// <summary>
        /// Builds the id for question index 0 of this area and skill, then returns the first loaded
        /// id above it. This needs allQuestionIds to be loaded and throws when no id is larger.
        /// </summary>
        public int GetNextQuestionId(int executiveSkillId)
        {
            var minQuestionId = RubricFormattedTextModel.GetQuestionId(areaOfConcernId, executiveSkillId, 0);
            return allQuestionIds!.First(id => id > minQuestionId);
        }

        /// <summary>
        /// Returns null and no pending key when a key already exists. Otherwise it refuses
        /// supervisor ids and any display index other than 1. It then creates a random key of
        /// AES_KEY_SIZE bytes and has recovery records prepared for it from every public key in the
        /// session.
        /// </summary>
        private StudentRecovery[]? GenerateStudentKeyWhenNeeded(int displayIndex, out byte[]? pendingStudentKey)
        {
            if (studentKey != null)
            {
                pendingStudentKey = null;
                return null;
            }
            int userId = Session.currentUserId;
            if (SupervisorModel.SUPERVISOR_ID.Contains(userId)) throw new UnauthorizedAccessException($"Only coach can generate student key!");
            if (displayIndex != 1) throw new ArgumentException($"Student key is not generated from the first question!");
            EncryptionEngine.GenerateRandomBytes(EncryptionEngine.AES_KEY_SIZE, out pendingStudentKey!);
            StudentRecoveryModel studentRecoveryModel = new() { allPublicKeys = Session.allPublicKeys };
            return studentRecoveryModel.PrepareStudentKeyRecoverys(studentId, SEQUENCE, userId, pendingStudentKey);
        }
    }
}
