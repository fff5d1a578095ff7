using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Model.Users;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Common;
using ECOPES.Record.Programme;
using ECOPES.Record.Student;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using RepoAgent = ECOPES.Repository.RepositoryAgent;
using RepoCommand = ECOPES.Repository.Command;
using ECOPES.Engine.Encryption;
using ECOPES.Entity;

namespace ECOPES.Model.Programme {
    /// <summary>
    /// Multi-entity operations for <see cref="ProgrammeEvaluationModel"/> collation.
    /// </summary>
    public class ProgrammeEvaluationModelCollation {

        readonly int id;
        readonly int schoolYear;

        byte[] evaluationKey;
        byte[] difficultyKey;

        /// <summary>
        /// Map from student ID to key of self evaluation text,
        /// updated upon `Save()`; null when failed.
        /// </summary>
        Dictionary<int, byte[]> allStudentKeys;

        /// <summary>
        /// User ID of programme evaluation.
        /// </summary>
        public const int USER_ID = 1000;

        /// <summary>
        /// Constructor for a programme evaluation instance to retrieve, update, or delete.
        /// </summary>
        /// <param name="id">ID given at evaluation creation, must be valid in repository.</param>
        public ProgrammeEvaluationModelCollation(int id) {
            this.id = id;
            this.schoolYear = ProgrammeEvaluationModel.GetSchoolYear(id);
            // Session keys pair USER_ID with the offset plus ID. For ID 42 the evaluation key sits
            // at (1000, 1000042) and the difficulty key at (1000, 2000042).
            var sessionKey = (USER_ID, ProgrammeEvaluation.KEY_SEQUENCE_BASE + id);
            // The session entry is replaced by the 32-byte result, so later lookups see the
            // shortened key.
            Session.userKeys[sessionKey].Shorten(out evaluationKey, EncryptionEngine.AES_KEY_SIZE);
            Session.userKeys[sessionKey] = evaluationKey;
            sessionKey = (USER_ID, ProgrammeDifficulty.KEY_SEQUENCE_BASE + id);
            Session.userKeys[sessionKey].Shorten(out difficultyKey, EncryptionEngine.AES_KEY_SIZE);
            Session.userKeys[sessionKey] = difficultyKey;
        }

        /// <summary>
        /// Constructor for a programme evaluation instance to create.
        /// </summary>
        /// <remarks>`Create()` can be called only once after construction.</remarks>
        /// <param name="schoolYear">School year initiated with.</param>
        /// <exception cref="ArgumentException">School year was invalid (not in [2000, 9999]).</exception>
        public ProgrammeEvaluationModelCollation(short schoolYear) {
            this.schoolYear = schoolYear;
            if (schoolYear < 2000
                || schoolYear > 9999) {
                throw new ArgumentException($"School year must be between 2000 and 9999!");
            }
        }

        /// <summary>
        /// Generate a valid <see cref="ProgrammeEvaluationContext"/> instance based on the `schoolYear` given.
        /// </summary>
        /// <remarks>The created context instance has no database commitment until `Save()` called.</remarks>
        /// <param name="status">Repository status after operation; `Tag` being ID on success.</param>
        /// <returns>A valid context; null when failed (preview it for error details).</returns>
        /// <exception cref="InvalidOperationException">`schoolYear` not set.</exception>
        public ProgrammeEvaluationContext Create(out (string tag, string text) status) {
            // Only the schoolYear constructor leaves id at default and schoolYear set. An instance
            // built from an ID is refused here.
            if (schoolYear == default || id != default) {
                throw new InvalidOperationException($"Must use `schoolYear` constructor when creating in {nameof(ProgrammeEvaluationModelCollation)}!");
            }
            var agent = new RepoAgent(new RepoCommand[] {
                StudentDetailModel.SelectBySchoolYearCommand(schoolYear),
                CoachingGoalSettingModel.EnquiryYearlyCommand(),
                CoachingSessionModel.EnquiryYearlyEndpointsCommand(isWholly: false),
                CoachingSessionModel.EnquiryYearlyEvaluationCommand(),
                CoachingEvaluationModel.EnquiryYearlyCommand()
            });
            status = agent.Execute();
            if (!status.IsSuccess()) {
                return null;
            }
            var resultSets = agent.resultSets;
            var students = new StudentDetailModel().SupplyData(resultSets[0]).Retrieve();
            var goalSettings = new CoachingGoalSettingModel().SupplyData(resultSets[1]).RetrieveAllYearly();
            // Missing student or goal-setting data is reported with the F012 tag, even though the
            // repository call succeeded.
            if (students == null || goalSettings == null) {
                status = ("F012", null);
                return null;
            }
            // No earlier programme rows exist on creation, so null is passed in their place.
            var reviewStudentRecords = ProgrammeStudentModel.Transform(students, null);
            var sessionSummaries = new CoachingEvaluationModel().SupplyData(resultSets[4]).RetrieveYearly(resultSets[3]);
            ProgrammeStudentModel.SupplyCurrentInformation(reviewStudentRecords, goalSettings, resultSets[2], sessionSummaries);
            return new ProgrammeEvaluationContext {
                schoolYear = this.schoolYear,
                sequence = 0,
                reviewStudentRecords = ProgrammeStudentModel.Sort(reviewStudentRecords),
                access = Access.EDIT
            };
        }

        /// <summary>
        /// Retrieve a valid <see cref="ProgrammeEvaluationContext"/> instance based on the `id`.
        /// </summary>
        /// <param name="status">Repository status after operation; `Tag` being ID on success.</param>
        /// <returns>A valid context; null when failed (preview it for error details).</returns>
        public ProgrammeEvaluationContext Retrieve(out (string tag, string text) status) {
            var agent = new RepoAgent(new RepoCommand[] {
                ProgrammeEvaluationModel.SelectCommand(id),
                ProgrammeDifficultyModel.SelectCommand(id),
                ProgrammeStudentModel.SelectCommand(id),
                StudentDetailModel.SelectByPreviousCommand(),
                StudentDetailModel.SelectBySchoolYearCommand(),
                CoachingGoalSettingModel.EnquiryYearlyCommand(),
                CoachingSessionModel.EnquiryYearlyEndpointsCommand(isWholly: false),
                CoachingSessionModel.EnquiryYearlyEvaluationCommand(),
                CoachingEvaluationModel.EnquiryYearlyCommand()
            });
            status = agent.Execute();
            if (!status.IsSuccess()) {
                return null;
            }
            var resultSets = agent.resultSets;
            var evaluation = new ProgrammeEvaluationModel().SupplyData(resultSets[0]).Retrieve(evaluationKey);
            var difficulties = new ProgrammeDifficultyModel().SupplyData(resultSets[1]).Retrieve(difficultyKey);
            var programmeStudents = new ProgrammeStudentModel().SupplyData(resultSets[2]).Retrieve();
            var finishedStudents = new StudentDetailModel().SupplyData(resultSets[3]).Retrieve();
            var students = new StudentDetailModel().SupplyData(resultSets[4]).Retrieve();
            var goalSettings = new CoachingGoalSettingModel().SupplyData(resultSets[5]).RetrieveAllYearly();
            if (evaluation == null || difficulties == null || programmeStudents == null || finishedStudents == null || students == null || goalSettings == null) {
                status = ("F012", null);
                return null;
            }
            var programmeEvaluationContext = ProgrammeEvaluationModel.Transform(evaluation, difficulties);
            // A submission time marks the evaluation as final. Its stored student rows are shown
            // read-only and not refreshed from coaching data.
            var submitted = evaluation.submissionTime != null;
            Dictionary<int, ReviewStudentRecord> reviewStudentRecords = null;
            if (submitted) {
                // Submitted regular student records - from previous school year,
                reviewStudentRecords = ProgrammeStudentModel.Transform(programmeStudents, finishedStudents);
            } else {
                // or updated from the year's ending evaluation,
                reviewStudentRecords = ProgrammeStudentModel.Transform(students, programmeStudents);
                // Result sets 6 to 8 are only read for an unsubmitted evaluation. They are still
                // queried either way.
                var sessionSummaries = new CoachingEvaluationModel().SupplyData(resultSets[8]).RetrieveYearly(resultSets[7]);
                ProgrammeStudentModel.SupplyCurrentInformation(reviewStudentRecords, goalSettings, resultSets[6], sessionSummaries);
            }
            programmeEvaluationContext.reviewStudentRecords = ProgrammeStudentModel.Sort(reviewStudentRecords);
            programmeEvaluationContext.access = submitted ? Access.VIEW : Access.EDIT;
            return programmeEvaluationContext;
        }

        /// <summary>
        /// Save a given <see cref="ProgrammeEvaluationContext"/> instance into database.
        /// </summary>
        /// <remarks>Should call before `Preview()` so as to confirm the saved ID upon success.</remarks>
        /// <param name="programmeEvaluationContext">Context instance to save; see ID/sequence update.</param>
        /// <param name="withSubmission">Save as completed when true.</param>
        /// <returns>Repository status after operation.</returns>
        /// <exception cref="InvalidOperationException">`schoolYear` not set in context.</exception>
        public (string tag, string text) Save(ProgrammeEvaluationContext programmeEvaluationContext, bool withSubmission = false) {
            // The context's year is checked here, while the sequence enquiry below uses this
            // instance's own schoolYear.
            if (programmeEvaluationContext.schoolYear < 2000
                || programmeEvaluationContext.schoolYear > 9999) {
                throw new InvalidOperationException($"`schoolYear`  must be set in `programmeEvaluationContext`!");
            }
            // Both generators throw UnauthorizedAccessException for non-supervisors before any
            // command is built. Keys come before model generation because the texts are encrypted
            // with them.
            var pendingUserRecoveries = GenerateUserKeysWhenNeeded(out var pendingEvaluationKey, out var pendingDifficultyKey);
            var pendingStudentRecoveries = GenerateStudentKeysWhenNeeded(programmeEvaluationContext.reviewStudentRecords, programmeEvaluationContext.id, out var pendingStudentKeys);
            
            // The existing key wins; the pending key is used only on first save.
            var programmeEvaluation = new ProgrammeEvaluationModel().GenerateSingle(programmeEvaluationContext, evaluationKey ?? pendingEvaluationKey);
            var programmeDifficulties = new ProgrammeDifficultyModel().Generate(programmeEvaluationContext.difficultys, difficultyKey ?? pendingDifficultyKey);
            var programmeStudents = new ProgrammeStudentModel().Generate(programmeEvaluationContext.reviewStudentRecords, allStudentKeys, withSubmission);

            var resultSetParams = new List<object>(4);
            // Order matters. The sequence is enquired first into resultSetParams for the upsert,
            // and difficulty and student rows are deleted before upsert so removed entries do not
            // linger.
            var repoCommands = new List<RepoCommand>(8) {
                ProgrammeEvaluationModel.EnquireSequenceCommand(schoolYear, resultSetParams),
                ProgrammeEvaluationModel.UpsertCommand(programmeEvaluation, withSubmission, resultSetParams),
                ProgrammeDifficultyModel.DeleteBeforeUpsertCommand(programmeEvaluation),
                ProgrammeDifficultyModel.UpsertCommand(programmeDifficulties, programmeEvaluation),
                ProgrammeStudentModel.DeleteBeforeUpsertCommand(programmeEvaluation),
                ProgrammeStudentModel.UpsertCommand(programmeStudents, programmeEvaluation)
            };
            if (pendingUserRecoveries != null) {
                repoCommands.Add(UserRecoveryModel.UpsertCommand(pendingUserRecoveries, programmeEvaluation));
            }
            // An empty recovery array adds no command, for example when every student already had
            // a key.
            if (pendingStudentRecoveries != null && pendingStudentRecoveries.Length > 0) {
                repoCommands.Add(StudentRecoveryModel.UpsertCommand(pendingStudentRecoveries, programmeEvaluation));
            }
            var agent = new RepoAgent(repoCommands);
            
            // Keys are published to the session only after a successful commit, so a failed save
            // leaves no key in the session without its recovery rows.
            var status = agent.Execute(readOnly: false);
            if (!status.IsSuccess()) {
                allStudentKeys = null;
                return status;
            }

            // The ID is read after execution, because a new evaluation only receives it from the
            // upsert.
            var id = programmeEvaluation.id;
            programmeEvaluationContext.UpdateSequence(programmeEvaluation.sequence, id);
            if (pendingEvaluationKey != null) {
                evaluationKey = pendingEvaluationKey;
                Session.userKeys[(USER_ID, ProgrammeEvaluation.KEY_SEQUENCE_BASE + id)] = pendingEvaluationKey;
            }
            if (pendingDifficultyKey != null) {
                difficultyKey = pendingDifficultyKey;
                Session.userKeys[(USER_ID, ProgrammeDifficulty.KEY_SEQUENCE_BASE + id)] = pendingDifficultyKey;
            }
            if (pendingStudentKeys != null && pendingStudentKeys.Count > 0) {
                var sequence = ProgrammeStudent.KEY_SEQUENCE_BASE + id;
                foreach (var studentId in pendingStudentKeys.Keys) {
                    // Only newly generated student keys are added. Reused keys are already in the
                    // session.
                    Session.studentKeys[(studentId, sequence)] = pendingStudentKeys[studentId]; // allStudentKeys is superset
                }
            }
            return status;
        }

        /// <summary>
        /// Delete a specific <see cref="ProgrammeEvaluationModel"/> instance from database.
        /// </summary>
        /// <returns>Repository status after operation.</returns>
        /// <exception cref="InvalidOperationException">Instance's ID is default.</exception>
        public (string tag, string text) Delete() {
            if (id == default) {
                throw new InvalidOperationException($"Must specify `id` in {nameof(ProgrammeEvaluationModelCollation)} first to delete!");
            }
            // The evaluation row is upserted as deleted, while its child rows and recovery rows
            // are removed outright.
            var programmeEvaluationDeleted = ProgrammeEvaluationModel.GenerateDeleted(id);
            var agent = new RepoAgent(new RepoCommand[] {
                ProgrammeEvaluationModel.UpsertDeleteCommand(programmeEvaluationDeleted),
                ProgrammeDifficultyModel.DeleteCommand(id),
                ProgrammeStudentModel.DeleteCommand(id),
                UserRecoveryModel.DeleteCommand(USER_ID, ProgrammeEvaluation.KEY_SEQUENCE_BASE + id),
                UserRecoveryModel.DeleteCommand(USER_ID, ProgrammeDifficulty.KEY_SEQUENCE_BASE + id),
                StudentRecoveryModel.DeleteBySequenceCommand(ProgrammeStudent.KEY_SEQUENCE_BASE + id)
            });
            var status = agent.Execute(readOnly: false);
            if (!status.IsSuccess()) {
                return status;
            }
            // Session keys are zeroed only after the database delete succeeds. A failed delete
            // keeps them usable.
            ClearSessionSecrets(id);
            return status;
        }

        /// <summary>
        /// Generate commands for programme evaluation keys recovery, if needed.
        /// </summary>
        /// <param name="pendingEvaluationKey">Key assigned for future evaluation commit; null if existed.</param>
        /// <param name="pendingDifficultyKey">Key assigned for future difficulty commit; null if existed.</param>
        /// <returns>User key recovery to upsert; null if existed or defaulted.</returns>
        /// <exception cref="UnauthorizedAccessException">Required supervisor privilege to generate.</exception>
        private UserRecovery[] GenerateUserKeysWhenNeeded(out byte[] pendingEvaluationKey,
            out byte[] pendingDifficultyKey) {
            if (!SupervisorModel.SUPERVISOR_ID.Contains(Session.currentUserId)) {
                throw new UnauthorizedAccessException("Only supervisors can generate evaluation keys!");
            }
            // An existing evaluation key means both keys were loaded in the constructor, so
            // nothing new is made and no recovery rows are written. The difficulty key is assumed
            // to follow the evaluation key.
            if (evaluationKey != null) {
                pendingEvaluationKey = null;
                pendingDifficultyKey = null;
                return null;
            }
            EncryptionEngine.GenerateRandomBytes(EncryptionEngine.AES_KEY_SIZE, out pendingEvaluationKey);
            EncryptionEngine.GenerateRandomBytes(EncryptionEngine.AES_KEY_SIZE, out pendingDifficultyKey);
            var supervisors = new HashSet<int> { USER_ID };
            var userRecoveryModel = new UserRecoveryModel {
                allPublicKeys = Session.allPublicKeys
            };
            // Offsets 1000000 and 2000000 separate the evaluation key from the difficulty key
            // under the one USER_ID. They must match the session keys used in the constructor,
            // Save and Delete.
            userRecoveryModel.GenerateUserKeyRecoverys(USER_ID, ProgrammeEvaluation.KEY_SEQUENCE_BASE,
                pendingEvaluationKey, supervisors);
            userRecoveryModel.GenerateUserKeyRecoverys(USER_ID, ProgrammeDifficulty.KEY_SEQUENCE_BASE,
                pendingDifficultyKey, supervisors);
            return userRecoveryModel.data;
        }

        /// <summary>
        /// Generate commands for student evaluation keys recovery, if needed.
        /// </summary>
        /// <param name="reviewStudentRecords">Reviewed student records to update.</param>
        /// <param name="programmeEvaluationId">Associated programme evaluation's ID given.</param>
        /// <param name="pendingStudentKeys">Evaluation keys assigned for future text commit; null if existed.</param>
        /// <returns>Student key recovery to upsert; null if existed or defaulted.</returns>
        /// <exception cref="UnauthorizedAccessException">Required supervisor privilege to generate.</exception>
        private StudentRecovery[] GenerateStudentKeysWhenNeeded(ReviewStudentRecord[] reviewStudentRecords, int programmeEvaluationId, out Dictionary<int, byte[]> pendingStudentKeys) {
            if (!SupervisorModel.SUPERVISOR_ID.Contains(Session.currentUserId)) {
                throw new UnauthorizedAccessException("Only supervisors can generate student evaluation keys!");
            }
            // Records may carry no evaluation ID yet, or this evaluation's ID. Any other ID is
            // rejected before keys are touched.
            if (reviewStudentRecords.Any(s => s.programmeEvaluationId != default && s.programmeEvaluationId != programmeEvaluationId)) {
                throw new ArgumentException("`reviewStudentRecords` mismatch `programmeEvaluationId`!");
            }
            // Keys are built once per instance and kept for later saves. Save resets this map to
            // null after a failed commit, so the next attempt builds it again instead of reusing
            // keys that were never stored.
            if (allStudentKeys != null) {
                pendingStudentKeys = null;
                return null;
            }
            // Student keys are filed under (studentId, 1000000 + evaluation ID), the same offset
            // Save and Delete use. For evaluation 7 that is 1000007.
            var sequence = ProgrammeStudent.KEY_SEQUENCE_BASE + programmeEvaluationId;
            allStudentKeys= new Dictionary<int, byte[]>(reviewStudentRecords.Length);
            pendingStudentKeys = new Dictionary<int, byte[]>(reviewStudentRecords.Length);
            var studentRecoveryModel = new StudentRecoveryModel {
                allPublicKeys = Session.allPublicKeys
            };
            foreach (var rs in reviewStudentRecords) {
                var studentId = rs.studentId;
                var studentKeySessionKey = (studentId, sequence);
                // A record with no evaluation ID gets a fresh 32-byte key and a recovery entry. A
                // record tied to this evaluation reuses the key already in the session, and that
                // session entry must exist.
                if (rs.programmeEvaluationId == default) { // was last year's student, generate anew
                    EncryptionEngine.GenerateRandomBytes(EncryptionEngine.AES_KEY_SIZE,
                                                         out var studentKey);
                    allStudentKeys[studentId] = studentKey;
                    pendingStudentKeys[studentId] = studentKey;
                    studentRecoveryModel.PrepareStudentKeyRecoverys(studentId,
                        ProgrammeStudent.KEY_SEQUENCE_BASE,
                        USER_ID, studentKey);
                } else { // was being evaluated, given its key in session
                    allStudentKeys[studentId] = Session.studentKeys[studentKeySessionKey];
                }
            }
            // Recovery entries addressed to USER_ID are dropped, so only entries for other user
            // IDs are upserted.
            return studentRecoveryModel.data.Where(r => r.userId != USER_ID).ToArray();
        }

        /// <summary>
        /// Zero out a programme evaluation's symmetric key and secret in session upon deletion.
        /// </summary>
        /// <param name="id">ID of programme evaluation which was committed.</param>
        private static void ClearSessionSecrets(int id) {
            foreach (var sessionKey in new[] {
                (USER_ID, ProgrammeEvaluation.KEY_SEQUENCE_BASE + id),
                (USER_ID, ProgrammeDifficulty.KEY_SEQUENCE_BASE + id)
            }) {
                var pendingKey = Session.userKeys[sessionKey];
                // The bytes are zeroed before removal, so other holders of the same array
                // reference also see zeros.
                Array.Clear(pendingKey, 0, pendingKey.Length);
                Session.userKeys.Remove(sessionKey);
            }
            var sequence = ProgrammeStudent.KEY_SEQUENCE_BASE + id;
            // ToArray snapshots the matching keys, so entries can be removed from the dictionary
            // inside the loop.
            foreach (var sessionKey in Session.studentKeys.Keys.Where(k => k.Item2 == sequence).ToArray()) {
                var pendingKey = Session.studentKeys[sessionKey];
                Array.Clear(pendingKey, 0, pendingKey.Length);
                Session.studentKeys.Remove(sessionKey);
            }
        }

        /// <summary>
        /// Retrieve a valid <see cref="ProgrammeEvaluationSummaryRecord"/> instance
        /// for the programme evaluation overview page upon load.
        /// </summary>
        /// <param name="status">Repository status after operation; `Tag` being ID on success.</param>
        /// <returns>A valid record of summary; null when failed (preview it for error details).</returns>
        public static ProgrammeEvaluationSummaryRecord RetrieveSummary(out (string tag, string text) status) {
            var agent = new RepoAgent(new RepoCommand[] {
                ProgrammeEvaluationModel.SelectBriefCommand(),
                StudentDetailModel.EnquirySchoolYear()
            });
            status = agent.Execute();
            if (!status.IsSuccess()) {
                return null;
            }
            var schoolYears = new StudentDetailModel().SupplyData(agent.resultSets[1]).GetAllSchoolYears();
            var briefDictionary = new ProgrammeEvaluationModel().SupplyData(agent.resultSets[0])
                                                                .RetrieveBrief(schoolYears);
            return new ProgrammeEvaluationSummaryRecord {
                programmeEvaluationBriefs = briefDictionary.OrderByDescending(p => p.Key)
                    .ToDictionary(p => p.Key, p => new ObservableCollection<ProgrammeEvaluationBrief>(p.Value))
            };
        }
        
        /// <summary>
        /// Make up information not in the <see cref="ProgrammeEvaluationContext"/> instance
        /// for the printable PDF report.
        /// </summary>
        /// <param name="programmeEvaluationContext">Programme evaluation to print.</param>
        /// <returns>Array of report records.</returns>
        public static ProgrammeEvaluationReportRecord[] TransformAsReport(ProgrammeEvaluationContext programmeEvaluationContext) {
            var commonProgrammeEvaluationReportRecord = new ProgrammeEvaluationReportRecord {
                reportDate = DateTimeOffset.Now
            };
            programmeEvaluationContext.CopyPropertiesTo(commonProgrammeEvaluationReportRecord, ProgrammeEvaluationModel.PROPERTY_NAMES_REPORT);
            commonProgrammeEvaluationReportRecord.meetingDate = programmeEvaluationContext.meetingDate ?? default(DateTimeOffset);
            commonProgrammeEvaluationReportRecord.presentPerson = commonProgrammeEvaluationReportRecord.presentPerson?.ReplaceLineBreak();
            var studentCount = programmeEvaluationContext.reviewStudentRecords.Length;
            var difficultyCount = programmeEvaluationContext.difficultys.Count;
            // With neither students nor difficulties, one header-only row is returned so the
            // report still prints.
            if (studentCount == default && difficultyCount == default) {
                var onlyRecord = commonProgrammeEvaluationReportRecord.ShallowCopy();
                onlyRecord.studentId = default;
                onlyRecord.difficultyId = default;
                return new[] { onlyRecord };
            }
            // Rows pair student i with difficulty i. With 5 students and 2 difficulties there are
            // 5 rows, and rows 3 to 5 have no difficulty of their own.
            var maxCount = Math.Max(studentCount, difficultyCount);
            var reportRecords = Enumerable.Range(1, maxCount)
                                          .Select(i => commonProgrammeEvaluationReportRecord.ShallowCopy())
                                          .ToArray();
            for (var i = 0; i < studentCount; i++) {
                var srr = programmeEvaluationContext.reviewStudentRecords[i];
                srr.CopyPropertiesTo(reportRecords[i], ProgrammeStudentModel.PROPERTY_NAME_REPORT);
                reportRecords[i].dateFirstRegularCoaching = srr.dateFirstRegularCoaching;
                reportRecords[i].dateFinalEvaluation = srr.dateFinalEvaluation;
                reportRecords[i].dateGoalAttainment = srr.dateGoalAttainment;
                reportRecords[i].progress = reportRecords[i].progress?.ReplaceLineBreak();
                reportRecords[i].followUp = reportRecords[i].followUp?.ReplaceLineBreak();
            }
            for (var i = 0; i < difficultyCount; i++) {
                var pdc = programmeEvaluationContext.difficultys[i];
                // Difficulty numbers are 1-based in row order, not stored IDs.
                reportRecords[i].difficultyId = i + 1;
                reportRecords[i].difficulty = pdc.difficulty?.ReplaceLineBreak();
                reportRecords[i].solution = pdc.solution?.ReplaceLineBreak();
            }
            for (var i = 0; i < maxCount; i++) {
                reportRecords[i].sequence = i + 1;
            }
            // Extra student rows repeat the last difficulty's fields, so every row carries
            // difficulty values. In the 5-and-2 example, rows 3 to 5 copy row 2.
            if (studentCount > difficultyCount && difficultyCount > 0) {
                var lastDifficultyRecord = reportRecords[difficultyCount - 1];
                for (var i = difficultyCount; i < maxCount; i++) {
                    lastDifficultyRecord.CopyPropertiesTo(reportRecords[i], ProgrammeDifficultyModel.PROPERTY_NAMES_REPORT);
                }
            }
            // In the opposite case, extra difficulty rows repeat the last student's fields.
            if (difficultyCount > studentCount && studentCount > 0) {
                var lastStudentRecord = reportRecords[studentCount - 1];
                for (var i = studentCount; i < maxCount; i++) {
                    lastStudentRecord.CopyPropertiesTo(reportRecords[i], ProgrammeStudentModel.PROPERTY_NAME_REPORT);
                }
            }
            return reportRecords;
        }
    }
}
