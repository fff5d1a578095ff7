/*
 * Keeps one or more StudentDetail rows, builds the repository commands that read and write them,
 * and turns the encrypted rows into plain records with the per-student keys cached in Session. The
 * static methods build Command objects. Some of these take a fromPrevious callback that is handed
 * the earlier result sets of the same batch and returns the filter text. Instance state lives only
 * in data, which SupplyData, GenerateCreateStudentRecord or a successful
 * RetrieveCreateStudentRecord must fill before the Retrieve methods, GetStudentBrief or Prepare
 * are called.
 */
#nullable enable

using ECOPES.Entity;
using ECOPES.Engine.Encryption;
using ECOPES.Model.Users;
using ECOPES.Model.Utility;
using ECOPES.Model.Extension;
using ECOPES.Model.Rubric;
using ECOPES.Record;
using ECOPES.Record.Student;
using ECOPES.Record.Users;
using ECOPES.Record._ViewModel;
using ECOPES.Repository;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ECOPES.Model.Student
{
    public class StudentDetailModel : IBaseModel<StudentDetail, StudentDetailModel>
    {
        /// <summary>
        /// Either null (nothing supplied yet) or the array that every instance method reads from.
        /// </summary>
        public StudentDetail[]? data {get; private set;}

        /// <summary>
        /// Getter calls Single, so it throws unless data holds exactly one row, and yields null
        /// when data is null. The setter replaces data with a one-element array.
        /// </summary>
        public StudentDetail? datum 
        {
            get => data?.Single();
            private set => data = new StudentDetail[] {value!};
        }

        /// <summary>
        /// Property lists passed to CopyPropertiesTo or DecryptOne to choose which fields are
        /// copied between entity and record.
        /// </summary>
        public static readonly string[] PROPERTY_NAMES_BRIEF = ["id", "schoolYear", "studentName", "status"];
        private static readonly string[] PROPERTY_NAMES = ["id", "coachId", "schoolYear", "status", "creationTime"];
        private static readonly string[] PROPERTY_NAMES_CONTEXT = ["id", "creationTime", "coachId"];
        public static readonly string[] PROPERTY_NAMES_CORE = ["studentName", "classCode", "classNumber"];

        /// <summary>
        /// Second half of the (studentId, sequence) tuple used to look up a student's key in
        /// Session.studentKeys.
        /// </summary>
        private const int KEY_SEQUENCE = 1;

        public static Command SelectCommand(int id) => new
        (
            new Manipulate(Manipulations.Find<StudentDetail>),
            $" $._id = {id} "
        );

        /// <summary>
        /// A coach sees only their own students (a deleted one moves to coach 1000); other users
        /// see every student that is not deleted.
        /// </summary>
        public static Command SelectCommand(int userId, List<object> result) => new
        (
            new Manipulate(Manipulations.Find<StudentDetail>),
            SupervisorModel.IsCoach(userId) 
                ? $" $.coachId = {userId} "
                : " $.status != 'DELETED' ",
            null,
            new Option {result = result}
        );

        /// <summary>
        /// Leaves the filter empty and lets UseProgrammeEvaluationStudent build it from the earlier
        /// result sets at run time.
        /// </summary>
        public static Command SelectByPreviousCommand() => new
        (
            new Manipulate(Manipulations.Find<StudentDetail>),
            "",
            null,
            new Option {fromPrevious = UseProgrammeEvaluationStudent}
        );

        /// <summary>
        /// Same deferred pattern, but the filter comes from UseProgrammeEvaluationYear.
        /// </summary>
        public static Command SelectBySchoolYearCommand() => new
        (
            new Manipulate(Manipulations.Find<StudentDetail>),
            "",
            null,
            new Option {fromPrevious = UseProgrammeEvaluationYear}
        );

        public static Command SelectBySchoolYearCommand(int schoolYear) => new
        (
            new Manipulate(Manipulations.Find<StudentDetail>),
            $" $.schoolYear = {schoolYear} AND $.status != '{Status.DELETED}' "
        );

        public static Command UpsertCommand(StudentDetail studentDetail) => new
        (
            new Manipulate(Manipulations.Upsert<StudentDetail>),
            null,
            ToCurrentTime(studentDetail)
        );

        public static Command UpsertDeletedCommand(List<object> studentDetails) => new
        (
            new Manipulate(Manipulations.Upsert<StudentDetail>),
            "",
            ToDeleted(studentDetails)
        );

        public static Command UpdateCommand(int studentId, Status newStatus) => Command.Create
        (
            new Manipulate(Manipulations.Update<StudentDetail>),
            " SET {status: @0} WHERE $._id = @1 ",
            [newStatus.ToString(), studentId]
        );

        /// <summary>
        /// Returns one row per distinct school year that still has a non-deleted student, leaving
        /// out years of 0 or below.
        /// </summary>
        public static Command EnquirySchoolYear() => new
        (
            new Manipulate(Manipulations.SQL<StudentDetail>),
            $"SELECT @key AS {nameof(StudentDetail.schoolYear)} FROM {nameof(StudentDetail)} WHERE $.status != '{Status.DELETED}' AND $.schoolYear > 0 GROUP BY $.schoolYear;"
        );

        /// <summary>
        /// Runs only when the Lazy is evaluated. The entity is changed in place and a creation time
        /// that is already set is kept, so upserting an edited student does not reset it.
        /// </summary>
        private static Lazy<IEnumerable<object>> ToCurrentTime(StudentDetail studentDetail) => new (() =>
        {
            if (studentDetail.creationTime == DateTime.MinValue)
                studentDetail.creationTime = DateTime.Now;

            return new StudentDetail[] {studentDetail};
        });

        /// <summary>
        /// Each output row carries only id, coachId 1000 and DELETED; every other property stays at
        /// its default. Any element that is not a StudentDetail makes Cast throw on evaluation.
        /// </summary>
        private static Lazy<IEnumerable<object>> ToDeleted(List<object> studentDetails) => new (() =>
            studentDetails.Cast<StudentDetail>().Select(d => new StudentDetail 
                {
                    id = d.id, 
                    coachId = 1000, 
                    status = Status.DELETED
                }).ToArray()
        );

        /// <summary>
        /// Result set 0 must hold exactly one ProgrammeEvaluation, or Single throws. An unsubmitted
        /// evaluation gives the always-false filter " 1 = 0 ", so no students are returned.
        /// </summary>
        private static string UseProgrammeEvaluationStudent(List<object[]> previousResults, int currentSetNumber)
        {
            var programmeEvaluation = previousResults[0].Cast<ProgrammeEvaluation>().Single();

            if (programmeEvaluation.submissionTime == null)
                return " 1 = 0 ";

            // The ProgrammeStudent rows are read from the result set just before the current one.
            // For students 3 and 7 the filter becomes " $._id IN [3,7] ".
            var students = previousResults[currentSetNumber - 1].Cast<ProgrammeStudent>();

            int[] studentIds = students.Select(s => s.studentId).ToArray();

            return $" $._id IN [" + string.Join(",", studentIds) + "] ";
        }

        /// <summary>
        /// Works as the mirror of UseProgrammeEvaluationStudent. A submitted evaluation yields
        /// nothing here, while an unsubmitted one selects the current non-deleted students of its
        /// school year.
        /// </summary>
        private static string UseProgrammeEvaluationYear(List<object[]> previousResults, int _)
        {
            var programmeEvaluation = previousResults[0].Cast<ProgrammeEvaluation>().Single();

            if (programmeEvaluation.submissionTime != null)
                return " 1 = 0 ";

            return $" $.schoolYear = {programmeEvaluation.schoolYear} AND $.status != '{Status.DELETED}' ";
        }

        /// <summary>
        /// Distinct ids of the chosen result set, written as a bracketed list: ids 5, 5, 9 give "
        /// [5, 9] ".
        /// </summary>
        public static string UsePreviousStudents(List<object[]> previousResults, int resultSetNumber)
        {
            var studentIds = previousResults[resultSetNumber]
                .Cast<StudentDetail>()
                .Select(s => s.id)
                .ToHashSet();

            return " [" + string.Join(", ", studentIds) + "] ";
        }

        public StudentDetailModel() {}

        /// <summary>
        /// Create mode: datum is seeded with the coach, the school year from
        /// DateHelper.GetSchoolYear(true) and ACTIVE status, so a later GetStudentBrief or Prepare
        /// has a row to work on.
        /// </summary>
        public CreateStudentRecord GenerateCreateStudentRecord()
        {
            UserBrief coachBrief = Session.GetUserBrief(0);
            int coachId = coachBrief.id;

            datum = new StudentDetail()
            {
                coachId = coachId,
                schoolYear = DateHelper.GetSchoolYear(true),
                status = Status.ACTIVE
            };

            return new CreateStudentRecord()
            {
                coachId = coachId,
                coachName = coachBrief.name,
            };
        }

        /// <summary>
        /// Only the name comes from the record. The fields in PROPERTY_NAMES come from datum, which
        /// must already be set.
        /// </summary>
        public StudentBrief GetStudentBrief(CreateStudentRecord createStudentRecord)
        {
            var result = new StudentBrief()
            {
                studentName = createStudentRecord.studentName
            };

            return datum!.CopyPropertiesTo(result, PROPERTY_NAMES)!;
        }

        /// <summary>
        /// The plain fields of the record are encrypted with studentKey into the held datum, and
        /// that entity is returned.
        /// </summary>
        public StudentDetail Prepare(CreateStudentRecord createStudentRecord, byte[] studentKey) 
        {
            return datum!.EncryptFrom(createStudentRecord, studentKey);
        }

        /// <summary>
        /// A read failure passes the repository status through. Any row count other than one
        /// becomes ERROR.
        /// </summary>
        public CreateStudentRecord? RetrieveCreateStudentRecord(int id, out (string code, string? message) status)
        {
            StudentDetail[]? data = RepositoryAgent.Read<StudentDetail>(
                SelectCommand(id), 
                out status);

            if (data is null) return default;

            if (data.Length != 1)
            {
                status = StatusExtension.ERROR;
                return default;
            }

            var datum = data[0];
            
            // The coach name is looked up from the row's coachId before decryption, together with
            // the PROPERTY_NAMES_CONTEXT fields.
            var result = datum.CopyPropertiesTo(
                new CreateStudentRecord() {coachName = Session.GetUserBrief(datum.coachId).name}, 
                PROPERTY_NAMES_CONTEXT
            )!;
            
            // A missing session key or a failed decryption both land in the catch and give status
            // F012 with no record.
            try
            {
                byte[] studentKey = Session.studentKeys[(id, KEY_SEQUENCE)];
                result.DecryptFrom(datum, studentKey);
            }
            catch
            {
                status = ("F012", null);
                return default;
            }

            // The local array shadows the field, and it is stored only after decryption succeeds,
            // so a failed read leaves the model's earlier data untouched.
            this.data = data;
            return result;
        }

        /// <summary>
        /// All or nothing: if any name fails to decrypt the method returns null, not a partial
        /// dictionary. Duplicate ids in data would make ToDictionary throw.
        /// </summary>
        public Dictionary<int, StudentBrief>? RetrieveBriefs()
        {
            if (data is null)
                throw new InvalidOperationException("Supply data in `StudentDetailModel` first!");

            // Keys are trimmed and written back to Session before the parallel loop, so the loop
            // itself only reads the dictionary.
            PrepareExactKeys();

            var studentBriefs = new ConcurrentBag<StudentBrief>(); 
            
            // Can be set from several threads, but it only ever goes from false to true.
            bool hasDecryptionError = false;

            Parallel.ForEach(data, (studentDetail) => 
            {
                var studentKey = Session.studentKeys[(studentDetail.id, KEY_SEQUENCE)];
                string? studentName = studentDetail.DecryptOne(studentKey, "studentName_aes");
                if (studentName is null) 
                {
                    hasDecryptionError = true;
                    return;
                }

                var studentBrief = studentDetail!.CopyPropertiesTo(new StudentBrief()
                {
                    studentName = studentName
                }, PROPERTY_NAMES);
                studentBriefs.Add(studentBrief);
            });

            if (hasDecryptionError) return default;

            return studentBriefs.ToDictionary(b => b.id);
        }

        /// <summary>
        /// Uses the keys as they are stored in Session. The result order is not tied to the order
        /// of data, because the items are collected in a ConcurrentBag.
        /// </summary>
        public StudentDetailRecord[]? Retrieve()
        {
            if (data is null)
                throw new InvalidOperationException("Supply data in `StudentDetailModel` first!");
            
            var studentDetailRecords = new ConcurrentBag<StudentDetailRecord>();
            
            bool hasDecryptionError = false;

            Parallel.ForEach(data, (studentDetail) => 
            {
                var studentKey = Session.studentKeys[(studentDetail.id, KEY_SEQUENCE)];
                var studentDetailRecord = studentDetail!.DecryptOne(
                    new StudentDetailRecord(), studentKey, 
                    PROPERTY_NAMES);
                if (studentDetailRecord is null) 
                {
                    hasDecryptionError = true;
                    return;
                }
                studentDetailRecords.Add(studentDetailRecord);
            });

            if (hasDecryptionError) return default;

            return studentDetailRecords.ToArray();
        }

        /// <summary>
        /// datum must hold exactly one row and its key must already be in Session.
        /// </summary>
        public StudentDetailRecord RetrieveSingle()
        {
            var datum = this.datum!;
            var studentKey = Session.studentKeys[(datum.id, KEY_SEQUENCE)];
            return datum.DecryptOne(
                new StudentDetailRecord(), studentKey, 
                PROPERTY_NAMES)!;
        }

        /// <summary>
        /// Every key for the loaded students is replaced in Session with a copy cut to
        /// EncryptionEngine.AES_KEY_SIZE.
        /// </summary>
        private void PrepareExactKeys()
        {
            foreach (var student in data!)
            {
                var key = (student.id, KEY_SEQUENCE);
                var studentKey = Session.studentKeys[key];
                studentKey.Shorten(out var exactKey, EncryptionEngine.AES_KEY_SIZE);
                Session.studentKeys[key] = exactKey;
            }
        }

        public HashSet<int> GetAllSchoolYears()
            => data!.Select(d => d.schoolYear).ToHashSet();

        /// <summary>
        /// Replaces any earlier data and returns this so calls can be chained. An element that is
        /// not a StudentDetail makes Cast throw.
        /// </summary>
        public StudentDetailModel SupplyData(IEnumerable<object> data)
        {
            this.data = data.Cast<StudentDetail>().ToArray();
            return this;
        }

        public static (string code, string? message) UpdateStatus(int studentId, Status newStatus)
        {
            (string code, string? message) status = RepositoryAgent.Run(
                StudentDetailModel.UpdateCommand(studentId, newStatus)
            );

            // The cached brief is updated only after the database write succeeds, and it must
            // already exist for studentId.
            if (!status.IsSuccess()) return status;

            Session.studentBriefs[studentId].status = newStatus;
            return status;
        }
    }
}
