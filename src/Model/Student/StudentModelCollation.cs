/*
 * Coordinates one student's create, edit and delete across the detail model and the tables that
 * depend on the student. An id of 0 means a new student, and any other id edits or deletes that
 * student. Save writes the encrypted detail and its key-recovery entries in one repository run,
 * and Delete removes the student from every related table in one run. Session caches are changed
 * only after the run reports success.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ECOPES.Entity;
using ECOPES.Engine.Encryption;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Model.Programme;
using ECOPES.Model.Rubric;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Record.Programme;
using ECOPES.Repository;

namespace ECOPES.Model.Student
{
    public class StudentModelCollation(int id)
    {
        private readonly int id = id;
        private readonly StudentDetailModel studentDetailModel = new StudentDetailModel();

        /// <summary>
        /// Length in bytes of the fresh random key made on every save.
        /// </summary>
        private const int KEY_SIZE = 32;

        public CreateStudentRecord? RetrieveCreateStudentRecord(out (string code, string? message) status)
        {
            if (id == 0) // Create mode
            {
                status = StatusExtension.SUCCESS;
                return studentDetailModel.GenerateCreateStudentRecord();
            }

            // Edit mode
            return studentDetailModel.RetrieveCreateStudentRecord(id, out status); 
        }

        public async Task<(string code, string? message)> Save(CreateStudentRecord createStudentRecord)
        {
            int coachId = createStudentRecord.coachId;

            // A new key is made on each save, including edits, so all stored ciphertext and
            // recovery entries are rewritten with it.
            EncryptionEngine.GenerateRandomBytes(KEY_SIZE, out var studentKey);

            StudentDetail? studentDetail = default;
            StudentRecovery[]? studentRecoverys = default;

            // Encryption and recovery-entry building run in parallel. Both must finish before
            // their results are read below.
            var detailTask = Task.Run(() => 
            studentDetail = studentDetailModel.Prepare(createStudentRecord, studentKey));

            var recoveryTask = Task.Run(() => studentRecoverys = new StudentRecoveryModel 
                {allPublicKeys = Session.allPublicKeys}
                .PrepareStudentKeyRecoverys(
                id, StudentDetail.KEY_SEQUENCE, 
                coachId, studentKey
            ));

            await detailTask;
            await recoveryTask;

            (string code, string? message) status = 
            new RepositoryAgent(
            [
                StudentDetailModel.UpsertCommand(studentDetail!),
                StudentRecoveryModel.DeleteCommandBeforeUpsert(studentDetail!.id, StudentDetail.KEY_SEQUENCE),
                StudentRecoveryModel.UpsertCommand(studentRecoverys!, studentDetail),
            ]).Execute(false);

            if (!status.IsSuccess()) return status;

            int studentId = studentDetail!.id;
            // The session now holds the new key and brief, matching what was just written. A
            // failed run leaves the earlier key in place.
            Session.studentKeys[(studentId, StudentDetail.KEY_SEQUENCE)] = studentKey;
            Session.studentBriefs[studentId] = studentDetailModel.GetStudentBrief(createStudentRecord);

            return status;
        }

        /// <summary>
        /// The student row is soft-deleted through UpsertDeletedCommand, while the related rubric,
        /// coaching, recovery and programme rows are deleted in the same run.
        /// </summary>
        public (string code, string? message) Delete()
        {
            (string code, string? message) status = new RepositoryAgent(
            [
                StudentDetailModel.UpsertDeletedCommand(
                [
                    new StudentDetail()
                    {
                        id = id
                    }
                ]),
                StudentRecoveryModel.DeleteCommandSimple(id),
                StudentRubricModel.DeleteCommand(id),
                StudentRubricQuestionnaireModel.DeleteCommand(id),
                StudentRubricQuestionModel.DeleteCommand(id),
                CoachingGoalSettingModel.DeleteCommand(id),
                CoachingSmallGoalModel.DeleteCommand(id),
                CoachingSessionModel.DeleteCommand(id),
                CoachingPlanModel.DeleteCommand(id),
                CoachingEvaluationModel.DeleteCommand(id),
                CoachingRewardPlanModel.DeleteCommand(id),
                ProgrammeStudentModel.DeleteStudentCommand(id)
            ]).Execute(false);

            if (!status.IsSuccess()) return status;

            Session.studentBriefs.Remove(id);

            // Keys are copied to an array first so entries can be removed while looping. Each key
            // is zeroed before its entry is dropped, for every key sequence of this student.
            foreach (var key in Session.studentKeys.Keys.Where(k => k.Item1 == id).ToArray())
            {
                byte[] studentKey = Session.studentKeys[key];
                Array.Clear(studentKey, 0, studentKey.Length);
                Session.studentKeys.Remove(key);
            }

            return status;
        }
    }
}
