/*
 * Builds storage commands for per-student rows of a programme evaluation, encrypts review data
 * into those rows, and decrypts them back. Generate encrypts with one key per student and caches
 * the rows in data. SupplyData replaces that cache from a query result, and Retrieve decrypts it
 * with keys from Session.studentKeys. Transform builds a ReviewStudentRecord dictionary keyed by
 * student id, SupplyCurrentInformation overlays coaching data onto it, and Sort orders and numbers
 * it for display.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Record.Programme;
using ECOPES.Record.Student;
using ECOPES.Repository;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ECOPES.Model.Programme
{
    public class ProgrammeStudentModel : IBaseModel<ProgrammeStudent, ProgrammeStudentModel>
    {
        public ProgrammeStudent[] data { get; private set; }

        /// <summary>
        /// Ids are interpolated as integers straight into the condition text; id 12 gives "
        /// $.programmeEvaluationId = 12 ".
        /// </summary>
        public static Command SelectCommand(int programmeEvaluationId) => new(
            Manipulations.Find<ProgrammeStudent>, $" $.{nameof(programmeEvaluationId)} = {programmeEvaluationId} ");

        public static Command UpsertCommand(ProgrammeStudent[] programmeStudents, ProgrammeEvaluation correspondingProgrammeEvaluation) => new(
            Manipulations.Upsert<ProgrammeStudent>, null, new(() =>
            {
                Array.ForEach(programmeStudents, (s) => s.programmeEvaluationId = correspondingProgrammeEvaluation.id);
                return programmeStudents;
            }));

        public static Command DeleteCommand(int programmeEvaluationId) => new(
            Manipulations.Delete<ProgrammeStudent>, $" $.{nameof(programmeEvaluationId)} = {programmeEvaluationId} ");

        public static Command DeleteBeforeUpsertCommand(ProgrammeEvaluation correspondingProgrammeEvaluation) => new(
            Manipulations.Delete<ProgrammeStudent>, $" $.{nameof(ProgrammeStudent.programmeEvaluationId)} = @0 ",
                parameters: new(() => [correspondingProgrammeEvaluation.id]));

        public static Command DeleteStudentCommand(int studentId) => new(
            Manipulations.Delete<ProgrammeStudent>, $" $.{nameof(studentId)} = {studentId} ");

        public static Command DeleteBulkCommand(int studentsSetNumber) => new(
            Manipulations.Delete<ProgrammeStudent>, $" $.{nameof(ProgrammeStudent.studentId)} in ",
                option: new() { fromPrevious = (p, _) => Student.StudentDetailModel.UsePreviousStudents(p, studentsSetNumber) });

        /// <summary>
        /// Plain properties copied between the entity and its records next to the encrypted ones,
        /// in both Generate and Retrieve.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES =
        [
            nameof(ProgrammeStudent.programmeEvaluationId),
            nameof(ReviewStudentRecord.studentId),
            nameof(ReviewStudentRecord.dateFirstRegularCoaching),
            nameof(ReviewStudentRecord.dateFinalEvaluation),
            nameof(ReviewStudentRecord.dateGoalAttainment),
            nameof(ReviewStudentRecord.goalAttainmentProgress),
        ];
        /// <summary>
        /// Properties copied from a decrypted programme record when Transform starts from programme
        /// records.
        /// </summary>
        private static readonly string[] PROPERTY_NAME_RECORD =
        [
            nameof(ProgrammeStudent.programmeEvaluationId),
            nameof(ReviewStudentRecord.studentId),
            nameof(ReviewStudentRecord.coachName),
            nameof(ReviewStudentRecord.bigGoal),
            nameof(ReviewStudentRecord.progress),
            nameof(ReviewStudentRecord.followUp),
            nameof(ReviewStudentRecord.dateFirstRegularCoaching),
            nameof(ReviewStudentRecord.dateFinalEvaluation),
            nameof(ReviewStudentRecord.dateGoalAttainment),
            nameof(ReviewStudentRecord.goalAttainmentProgress),
        ];
        /// <summary>
        /// Properties that a stored programme record overrides when Transform starts from the
        /// yearly student details.
        /// </summary>
        private static readonly string[] PROPERTY_NAME_CORE =
        [
            nameof(ProgrammeStudent.programmeEvaluationId),
            nameof(ReviewStudentRecord.progress),
            nameof(ReviewStudentRecord.followUp),
        ];
        public static readonly string[] PROPERTY_NAME_REPORT =
        [
            nameof(ReviewStudentRecord.studentId),
            nameof(ReviewStudentRecord.studentName),
            nameof(ReviewStudentRecord.classCode),
            nameof(ReviewStudentRecord.classNumber),
            nameof(ReviewStudentRecord.coachName),
            nameof(ReviewStudentRecord.bigGoal),
            nameof(ReviewStudentRecord.progress),
            nameof(ReviewStudentRecord.followUp),
            nameof(ReviewStudentRecord.goalAttainmentProgress),
        ];

        /// <summary>
        /// Every studentId must have a key in exactKeys, otherwise the parallel query throws. The
        /// result is sorted by studentId and also stored in data.
        /// </summary>
        public ProgrammeStudent[] Generate(ReviewStudentRecord[] reviewStudentRecords, Dictionary<int, byte[]> exactKeys, bool withSubmission)
        {
            IEnumerable<ProgrammeStudent> encryptedProgrammeStudents = null;
            if (withSubmission)
            {
                encryptedProgrammeStudents = reviewStudentRecords.AsParallel().Select((s) =>
                    s.CopyPropertiesTo(new ProgrammeStudent(), PROPERTY_NAMES).EncryptFrom(s, exactKeys[s.studentId]));
            }
            else encryptedProgrammeStudents = reviewStudentRecords.AsParallel().Select((s) =>
                new ProgrammeStudent { studentId = s.studentId, goalAttainmentProgress = int.MaxValue }
                    .EncryptFrom(new ReviewStudentRecord() { progress = s.progress, followUp = s.followUp }, exactKeys[s.studentId]));
            return data = encryptedProgrammeStudents.OrderBy((s) => s.studentId).ToArray();
        }

        public ProgrammeStudentRecord[] Retrieve()
        {
            if (data == null) throw new InvalidOperationException("Supply data in `ProgrammeStudentModel` first!");
            if (data.Length == 0) return [];

            // All rows must share one evaluation id, or Single throws. The key sequence is that id
            // offset by KEY_SEQUENCE_BASE.
            int programmeEvaluationId = data.Select((s) => s.programmeEvaluationId).Distinct().Single();
            int keySequence = ProgrammeStudent.KEY_SEQUENCE_BASE + programmeEvaluationId;
            PrepareExactKeys(keySequence);

            var programmeStudentRecords = new ConcurrentBag<ProgrammeStudentRecord>();
            bool hasDecryptionError = false;
            // Any row that fails to decrypt makes the method return null. The returned order does
            // not follow data.
            Parallel.ForEach(data, (student) =>
            {
                var aesKey = Session.studentKeys[(student.studentId, keySequence)];
                var programmeStudentRecord = student.DecryptOne(new ProgrammeStudentRecord(), aesKey, PROPERTY_NAMES);
                if (programmeStudentRecord == null) { hasDecryptionError = true; return; }
                programmeStudentRecords.Add(programmeStudentRecord);
            });
            if (hasDecryptionError) return null;

            return [.. programmeStudentRecords];
        }

        /// <summary>
        /// Replaces each row's key with its first 32 bytes and zeroes the longer original. A key
        /// that is already 32 bytes is left as is, so repeated calls or duplicate student rows are
        /// harmless. A missing key throws KeyNotFoundException.
        /// </summary>
        private void PrepareExactKeys(int keySequence)
        {
            foreach (var programmeStudent in data)
            {
                var studentKeyCombination = (programmeStudent.studentId, keySequence);
                Session.studentKeys[studentKeyCombination].Shorten(out byte[] fresh);
                Session.studentKeys[studentKeyCombination] = fresh;
            }
        }

        public ProgrammeStudentModel SupplyData(IEnumerable<object> data)
        {
            // Cast throws InvalidCastException during ToArray if any element is not a
            // ProgrammeStudent.
            this.data = data.Cast<ProgrammeStudent>().ToArray();
            return this;
        }

        ProgrammeStudent IBaseModel<ProgrammeStudent, ProgrammeStudentModel>.datum =>
            throw new NotImplementedException("Use ProgrammeStudentModel `data` only.");

        /// <summary>
        /// Starts from programme records keyed by studentId, so duplicate ids throw. Each detail
        /// record's id must already be a key, or the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, ReviewStudentRecord> Transform(ProgrammeStudentRecord[] programmeStudentRecords, StudentDetailRecord[] programmeStudentDetailRecords)
        {
            var reviewStudentRecords = programmeStudentRecords.ToDictionary(
                (r) => r.studentId,
                (r) => r.CopyPropertiesTo(new ReviewStudentRecord(), PROPERTY_NAME_RECORD));
            foreach (var programmeStudentDetailRecord in programmeStudentDetailRecords)
            {
                var studentId = programmeStudentDetailRecord.id;
                programmeStudentDetailRecord.CopyPropertiesTo(reviewStudentRecords[studentId], Student.StudentDetailModel.PROPERTY_NAMES_CORE);
            }
            return reviewStudentRecords;
        }

        /// <summary>
        /// Starts from the yearly details keyed by id. coachName is filled only when
        /// Session.userBriefs knows the coach. Programme records for students outside that set are
        /// ignored.
        /// </summary>
        public static Dictionary<int, ReviewStudentRecord> Transform(StudentDetailRecord[] yearlyStudentDetailRecords, ProgrammeStudentRecord[] programmeStudentRecords = null)
        {
            var reviewStudentRecords = yearlyStudentDetailRecords.ToDictionary(
                (r) => r.id,
                (r) => r.CopyPropertiesTo(new ReviewStudentRecord
                {
                    studentId = r.id,
                    coachName = Session.userBriefs.TryGetValue(r.coachId, out var userBrief) ? userBrief.name : null,
                }, Student.StudentDetailModel.PROPERTY_NAMES_CORE));
            foreach (var programmeStudentRecord in programmeStudentRecords ?? [])
            {
                if (reviewStudentRecords.TryGetValue(programmeStudentRecord.studentId, out var reviewStudentRecord))
                    programmeStudentRecord.CopyPropertiesTo(reviewStudentRecord, PROPERTY_NAME_CORE);
            }
            return reviewStudentRecords;
        }

        /// <summary>
        /// Overlays current coaching data in three passes and skips students absent from the
        /// dictionary. A later record for the same student overwrites an earlier one.
        /// </summary>
        public static void SupplyCurrentInformation(Dictionary<int, ReviewStudentRecord> reviewStudentRecords,
            CoachingGoalSettingRecord[] coachingGoalSettingRecords,
            IEnumerable<object> endpoints,
            CoachingSessionSummaryRecord[] coachingEvaluationSessionSummarys)
        {
            foreach (var coachingGoalSettingRecord in coachingGoalSettingRecords)
            {
                var studentId = coachingGoalSettingRecord.id;
                if (reviewStudentRecords.TryGetValue(studentId, out var reviewStudentRecord))
                    reviewStudentRecord.bigGoal = coachingGoalSettingRecord.bigGoal;
            }
            // Each endpoint must be a CoachingSessionSummaryRecord, otherwise Cast throws.
            foreach (var coachingSessionSummaryRecord in endpoints.Cast<CoachingSessionSummaryRecord>().ToArray())
            {
                var studentId = coachingSessionSummaryRecord.studentId;
                if (reviewStudentRecords.TryGetValue(studentId, out var reviewStudentRecord))
                {
                    reviewStudentRecord.dateFirstRegularCoaching = coachingSessionSummaryRecord.firstSessionDate;
                    reviewStudentRecord.dateFinalEvaluation = coachingSessionSummaryRecord.finalSessionDate;
                }
            }
            foreach (var coachingEvaluationSessionSummaryRecord in coachingEvaluationSessionSummarys)
            {
                var studentId = coachingEvaluationSessionSummaryRecord.studentId;
                if (reviewStudentRecords.TryGetValue(studentId, out var reviewStudentRecord))
                {
                    reviewStudentRecord.dateGoalAttainment = coachingEvaluationSessionSummaryRecord.latestEvaluationSessionDate;
                    var latestAttainment = coachingEvaluationSessionSummaryRecord.latestAttainment;
                    // Only values from 0 to 10 are kept: 7 stays 7, while 11 or -3 become -1.
                    reviewStudentRecord.goalAttainmentProgress = latestAttainment >= 0 && latestAttainment <= 10 ? latestAttainment : -1;
                }
            }
        }

        /// <summary>
        /// At each level, blank class codes, class numbers and names sort after filled ones because
        /// false orders before true. The sorted records are then numbered 1, 2, 3 and so on into
        /// displaySequence.
        /// </summary>
        public static ReviewStudentRecord[] Sort(Dictionary<int, ReviewStudentRecord> reviewStudentRecords) =>
            reviewStudentRecords.Values
                .OrderBy((r) => string.IsNullOrWhiteSpace(r.classCode))
                .ThenBy((r) => r.classCode)
                .ThenBy((r) => string.IsNullOrWhiteSpace(r.classNumber))
                .ThenBy((r) => r.classNumber)
                .ThenBy((r) => string.IsNullOrWhiteSpace(r.studentName))
                .ThenBy((r) => r.studentName)
                .WithSequenceNumber((r, i) => r.displaySequence = i)
                .ToArray();
    }
}
