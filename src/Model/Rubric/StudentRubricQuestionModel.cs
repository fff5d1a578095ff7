/*
 * Stores a student's per-question rubric ratings as encrypted StudentRubricQuestion entities and
 * builds the repository commands that query, save and delete them. Several commands take a shared
 * result list, or a Lazy over one, so that a later command can use rows produced by an earlier
 * one. Examples are the question id lookup, the submitted-rubric check before an upsert, and the
 * choice of the next question. Decrypt and GenerateSingle convert between entities and
 * StudentQuestionRecord. The static Transform methods flatten decrypted records into key/value
 * pairs of ratings and remarks for one student.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;
using ECOPES.Record.Student;
using ECOPES.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ECOPES.Model.Rubric {
    using static RubricFormattedTextModel;

    public class StudentRubricQuestionModel : IBaseModel<StudentRubricQuestion, StudentRubricQuestionModel> {

        /// <summary>
        /// These plain fields are copied as they are between record and entity in GenerateSingle,
        /// and are passed to DecryptAll in Decrypt.
        /// </summary>
        static readonly string[] PROPERTY_NAMES = [nameof(StudentRubricQuestion.studentId),
                                                   nameof(StudentRubricQuestion.areaOfConcernId),
                                                   nameof(StudentRubricQuestion.executiveSkillId),
                                                   nameof(StudentRubricQuestion.questionNumber),
                                                   nameof(StudentRubricQuestion.rating)];

        public StudentRubricQuestion[] data { get; set; }

        /// <summary>
        /// Throws if data is null or holds more than one entity.
        /// </summary>
        public StudentRubricQuestion datum => data.SingleOrDefault();

        public static Command EnquireProgressCommand(int studentId, int? areaOfConcernId = null, List<object> result = null) {
            // Without an area, grouping by areaOfConcernId yields one intValue per area the
            // student has answers in. With an area, each answer is packed as area*1000 + skill*10
            // + questionNumber, e.g. area 2, skill 3, question 4 gives 2034. The parts stay
            // separable only while questionNumber is 0-9 and the skill id is below 100.
            var queryString = areaOfConcernId == null
                ? $"SELECT @key AS {nameof(Basic.intValue)} FROM {nameof(StudentRubricQuestion)} WHERE $.{nameof(StudentRubricQuestion.studentId)} = {studentId} GROUP BY $.{nameof(StudentRubricQuestion.areaOfConcernId)};"
                : $"SELECT $.{nameof(StudentRubricQuestion.areaOfConcernId)} * 1000 + $.{nameof(StudentRubricQuestion.executiveSkillId)} * 10 + questionNumber AS {nameof(Basic.intValue)} FROM {nameof(StudentRubricQuestion)} WHERE $.{nameof(StudentRubricQuestion.studentId)} = {studentId} AND $.{nameof(StudentRubricQuestion.areaOfConcernId)} = {areaOfConcernId};";

            // The caller's result list is passed in the options so the rows can be read by later
            // commands.
            return new Command(new(Manipulations.SQL<Basic>), queryString, null, new() { result = result });
        }

        /// <summary>
        /// Groups by the [area, skill] pair, so FIRST and LAST of the group key give its two parts
        /// and AVG averages that pair's ratings, e.g. ratings 2, 3 and 4 give 3.
        /// </summary>
        public static Command EnquireRatingCommand(int studentId) => new(new(Manipulations.SQL<StudentExecutiveSkillRatingRecord>), $"SELECT FIRST(@key) AS {nameof(StudentExecutiveSkillRatingRecord.areaOfConcernId)}, LAST(@key) AS {nameof(StudentExecutiveSkillRatingRecord.executiveSkillId)}, AVG(*.{nameof(StudentRubricQuestion.rating)}) AS {nameof(StudentExecutiveSkillRatingRecord.rating)} FROM {nameof(StudentRubricQuestion)} WHERE $.{nameof(StudentRubricQuestion.studentId)}={studentId} GROUP BY [$.{nameof(StudentRubricQuestion.areaOfConcernId)}, $.{nameof(StudentRubricQuestion.executiveSkillId)}];");

        public static Command SelectCommand(int studentId, List<object> result) => new(new(Manipulations.Find<StudentRubricQuestion>), $" $._{nameof(StudentRubricQuestion.id)} = @0 ", UseResult(studentId, result));

        public static Command SelectCommand(int studentId, int areaOfConcernId) => new(new(Manipulations.Find<StudentRubricQuestion>), $" $.{nameof(StudentRubricQuestion.studentId)} = {studentId} AND $.{nameof(StudentRubricQuestion.areaOfConcernId)} = {areaOfConcernId} ");

        public static Command UpsertCommand(StudentRubricQuestion studentRubricQuestion, List<object> completionResult) => new(new(Manipulations.Upsert<StudentRubricQuestion>), null, Verify(completionResult, studentRubricQuestion));

        public static Command DeleteCommand(int studentId) => new(new(Manipulations.Delete<StudentRubricQuestion>), $" $.{nameof(StudentRubricQuestion.studentId)} = {studentId} ");

        public static Command DeleteBulkCommand(int studentsSetNumber) => new(new(Manipulations.Delete<StudentRubricQuestion>), $" $.{nameof(StudentRubricQuestion.studentId)} IN ", null, new() { fromPrevious = (p, _) => StudentDetailModel.UsePreviousStudents(p, studentsSetNumber) });

        static Lazy<IEnumerable<object>> UseResult(int studentId, List<object> result) =>
            new(() => [GetId(studentId, result)]);

        static int GetId(int studentId, List<object> result) {
            // First throws if result is empty. Only the first RubricFormattedText's questionId is
            // used, with zero passed for the other two parts of the id.
            var questionId = result.Cast<RubricFormattedText>()
                                   .First()
                                   .questionId;

            return StudentRubricQuestion.GetId(studentId, 0, 0, questionId);
        }

        static Lazy<IEnumerable<object>> Verify(List<object> completionResult, StudentRubricQuestion studentRubricQuestion) {
            return new(() => {
                var submissionTime = completionResult
                    .Cast<StudentRubricQuestionnaire>()
                    .SingleOrDefault()
                    ?.submissionTime;

                // A missing questionnaire, a null time or DateTime.MinValue all count as not yet
                // submitted. Any other time throws, so no entity reaches the upsert. More than one
                // questionnaire in the list makes SingleOrDefault throw.
                if (submissionTime != null && submissionTime != DateTime.MinValue)
                    throw new DataIntegrityException("Rubric item cannot be saved since this rubric has already been submitted!");

                return [studentRubricQuestion];
            });
        }

        public static Lazy<IEnumerable<object>> GetNextQuestionId(List<object> allQuestionIdResult, List<object> completedQuestionIdResult, int? questionId = null) {
            // An explicit question id bypasses both result lists.
            if (questionId.HasValue)
                return new(() => [questionId.Value]);

            return new(() => {
                var allSet = allQuestionIdResult
                       .Cast<Basic>()
                       .Select(b => b.intValue)
                       .ToHashSet();

                var completedSet = completedQuestionIdResult
                       .Cast<Basic>()
                       .Select(b => b.intValue)
                       .ToHashSet();

                allSet.ExceptWith(completedSet);

                // The smallest unanswered id comes first. When every question is answered the
                // largest answered id is returned instead. For example, with all = {1001, 1002,
                // 1011} and completed = {1001} the result is 1002, and with all completed it is
                // 1011. If both lists are empty, Max throws.
                var nextQuestionId = allSet.Count != 0
                    ? allSet.Min()
                    : completedSet.Max();

                return [nextQuestionId];
            });
        }

        /// <summary>
        /// A skill counts as completed when none of the unanswered question ids maps to it through
        /// GetExecutiveSkillId. The group join pairs each skill with those ids, and the explicit
        /// OrderBy restores skill-id order after the parallel query. The skill's
        /// RubricExecutiveSkillModel.PROPERTY_NAMES fields are copied onto each progress.
        /// </summary>
        public static StudentExecutiveSkillProgress[] GenerateExecutiveSkillProgresses(IReadOnlyCollection<int> allQuestionIds, HashSet<int> completedQuestionIds, RubricExecutiveSkill[] rubricExecutiveSkills) {
            var remainingQuestionIds = new HashSet<int>(allQuestionIds);
            remainingQuestionIds.ExceptWith(completedQuestionIds);
            var remainingExecutiveSkillIds = remainingQuestionIds.Select(q => GetExecutiveSkillId(q))
                                                                 .ToHashSet()
                                                                 .AsParallel();

            return rubricExecutiveSkills.AsParallel()
                                        .GroupJoin(remainingExecutiveSkillIds, skill => skill.id, r => r, (skill, remainingGroup) => new { skill, remainingGroup })
                                        .OrderBy(a => a.skill.id)
                                        .Select(a => a.skill.CopyStructuredPropertiesTo(new StudentExecutiveSkillProgress { isCompleted = a.remainingGroup.Count() == 0 }, RubricExecutiveSkillModel.PROPERTY_NAMES))
                                        .ToArray();
        }

        #region Decrypt to Student Records

        /// <summary>
        /// Besides the plain fields, each record gets a question id rebuilt from its area, skill
        /// and question number.
        /// </summary>
        public StudentQuestionRecord[] Decrypt(byte[] exactKey) =>
            data.DecryptAll(
                exactKey,
                new StudentQuestionRecord[0],
                PROPERTY_NAMES,
                r => GetQuestionId(r.areaOfConcernId, r.executiveSkillId, r.questionNumber)
                 );

        #endregion

        #region Encrypt

        public StudentRubricQuestion GenerateSingle(StudentQuestionRecord studentQuestionRecord, byte[] exactKey) {
            if (exactKey == null) {
                throw new ArgumentNullException("`exactKey` must not be null!");
            }

            // Only the plain fields are copied here; EncryptFrom then fills the encrypted part
            // from the same record.
            var entityToEncrypt = studentQuestionRecord.CopyPropertiesTo(new StudentRubricQuestion(), PROPERTY_NAMES);

            // Replaces any loaded data with this one entity, so datum returns it afterwards.
            data = [entityToEncrypt];
            return entityToEncrypt.EncryptFrom(studentQuestionRecord, exactKey);
        }

        #endregion

        public StudentRubricQuestionModel SupplyData(IEnumerable<object> data) {
            this.data = data.Cast<StudentRubricQuestion>().ToArray();
            return this;
        }

        #region Transform

        public static object[,] Transform(int filterIndex, StudentQuestionRecord[] studentQuestionRecords, StudentBrief studentBrief, DateTime submissionTime, string emptyPlaceholders = "---;---") {
            var dictionary = TransformToDictionary(filterIndex, studentQuestionRecords, studentBrief, submissionTime, emptyPlaceholders);
            // Each dictionary entry becomes a row, with the key in column 0 and the value in
            // column 1, in the dictionary's enumeration order.
            var array = new object[dictionary.Count, 2];

            var j = 0;
            foreach (var item in dictionary) {
                array[j, 0] = item.Key;
                array[j, 1] = item.Value;
                j++;
            }

            return array;
        }

        public static Dictionary<string, object> TransformToDictionary(int filterIndex, StudentQuestionRecord[] studentQuestionRecords, StudentBrief studentBrief, DateTime submissionTime, string emptyPlaceholders) {
            var placeholders = emptyPlaceholders.Split(';');
            // filterIndex is 1-based. With the default "---;---" only 1 and 2 are valid, and
            // anything else throws IndexOutOfRangeException.
            var emptyPlaceholder = placeholders[filterIndex - 1];
            // The name and the en-GB formatted submission date are added before any question keys.
            var dictionary = new Dictionary<string, object>(50) {
                [nameof(StudentBrief.studentName)] = studentBrief.studentName,
                ["date"] = submissionTime.ToString("dd/MMM/yyyy", new System.Globalization.CultureInfo("en-GB")),
            };

            foreach (var studentQuestionRecord in studentQuestionRecords) {
                // Keys take the form "Q{skill}.{number}", e.g. skill 3, question 2 gives "Q3.2". A
                // later record with the same pair overwrites the earlier one.
                dictionary[$"Q{studentQuestionRecord.executiveSkillId}.{studentQuestionRecord.questionNumber}"] = studentQuestionRecord.rating;
            }

            // Each skill gets a "Remarks {skill}" entry. If every remark in the group is null or
            // empty, the entry is the placeholder. Otherwise the non-blank remarks are joined by
            // newlines as "3.2  text". A group holding only whitespace remarks therefore yields an
            // empty string.
            foreach (var remarkByGroup in studentQuestionRecords
                .GroupBy(q => q.executiveSkillId)
                .Select(executiveSkillGroup => (
                 skillId: executiveSkillGroup.Key,
                 remarks: executiveSkillGroup.All(es => string.IsNullOrEmpty(es.remark))
                    ? emptyPlaceholder
                    : string.Join("\n",
                         executiveSkillGroup.Where(q => !string.IsNullOrWhiteSpace(q.remark))
                                            .Select(q => $"{q.executiveSkillId}.{q.questionNumber}  {q.remark}"))))
                 .ToDictionary(es => $"Remarks {es.skillId}", es => es.remarks)) {
                dictionary[remarkByGroup.Key] = remarkByGroup.Value;
            }

            return dictionary;
        }

        #endregion
    }
}
