/*
 * Loads, saves and updates a student's goal setting, small goals and reward plan, each encrypted
 * with its own per-student key for sequences 21, 22 and 23. The constructor takes any of those
 * keys found in the session cache. Retrieve reads everything in one repository batch and builds
 * the view record with an access level and timeline. Save encrypts with the existing keys or
 * freshly generated ones, sends one batch, and caches new keys only once it succeeds. Update needs
 * all three keys and rolls plans back from the first future session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ECOPES.Engine.Encryption;
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Rubric;
using ECOPES.Record;
using Common = ECOPES.Record.Common;
using ECOPES.Record.Student;
using ECOPES.Record._ViewModel;
using ECOPES.Model.Student;
using ECOPES.Repository;
using static ECOPES.Model.Coaching.CoachingEvaluationModel;
using static ECOPES.Model.Coaching.CoachingPlanModel;
using static ECOPES.Model.Coaching.CoachingRewardPlanModel;
using static ECOPES.Model.Coaching.CoachingSmallGoalModel;
using static ECOPES.Model.Users.SupervisorModel;

namespace ECOPES.Model.Coaching {
	/// <summary>
	/// A record type for collating data of goal setting, small goal and reward plan during goal setting and planning process
	/// </summary>
	public class CoachingPlanningModelCollation {
		private readonly int studentId;
		public const int SESSION_ID_PLANNING = 0;
		/// <summary>
		/// Order matters: studentKeys[i] belongs to SEQUENCES[i], so 21 maps to 0, 22 to 1 and 23
		/// to 2, and Save's "sequence minus SEQUENCE_PLANNING" indexing depends on it.
		/// </summary>
		private static readonly int[] SEQUENCES = new[] { 21, 22, 23 };
		private const int SEQUENCE_PLANNING = 21;
		private const int SEQUENCE_SMALLGOAL = 22;
		private const int SEQUENCE_REWARDPLAN = 23;
		/// <summary>
		/// A slot stays null while the session cache has no key for that sequence; Save fills it
		/// after a successful write.
		/// </summary>
		private byte[][] studentKeys = new byte[3][];
		public CoachingPlanningModelCollation(int studentId) {
			this.studentId = studentId;

			// Each cached key goes through Shorten and the result is written back, so the cache
			// and this instance then share the same array.
			for (int i = 0; i < SEQUENCES.Length; i++) {
				int sequence = SEQUENCES[i];
				var keyTuple = new ValueTuple<int, int>(studentId, sequence);
				if (Session.studentKeys.ContainsKey(keyTuple)) {
					EncryptionExtension.Shorten(Session.studentKeys[keyTuple], out studentKeys[i]);
					Session.studentKeys[keyTuple] = studentKeys[i];
				}
			}
		}

		/// <summary>
		/// Returns null on a failed batch (repository status) or when goal setting, small goals,
		/// reward plan or student detail is missing (status "F012").
		/// </summary>
		public GoalSettingAndPlanningRecord Retrieve(out (string, string) status) {
			RepositoryAgent repositoryAgent = new RepositoryAgent(new Command[] {
				CoachingGoalSettingModel.SelectCommand(studentId),
				CoachingSmallGoalModel.SelectCommand(studentId),
				CoachingRewardPlanModel.SelectCommand(studentId),
				CoachingSessionModel.SelectCoreCommand(studentId),
				StudentDetailModel.SelectCommand(studentId),
				RubricAreaOfConcernModel.SelectCommand(),
				RubricExecutiveSkillModel.SelectCommand()
			});
			status = repositoryAgent.Execute();
			if (!status.IsSuccess()) return null;

			// Result sets come back in command order, so indexes 0 to 6 must follow the command
			// array above.
			var resultSets = repositoryAgent.resultSets;

			// Extract raw from result sets
			var coachingGoalSetting = new CoachingGoalSettingModel().SupplyData(resultSets[0]).Retrieve(studentKeys[0], false);
			var coachingSmallGoals = new CoachingSmallGoalModel().SupplyData(resultSets[1]).Retrieve(studentKeys[1]);
			var rewardPlan = new CoachingRewardPlanModel().SupplyData(resultSets[2]).Retrieve(studentKeys[2]);
			var coachingSessionModel = new CoachingSessionModel().SupplyData(resultSets[3]);
			var briefSessions = coachingSessionModel.RetrieveBrief();
			var studentDetailRecord = new StudentDetailModel().SupplyData(resultSets[4]).RetrieveSingle();
			var areaOfConcernViewers = new RubricAreaOfConcernModel().SupplyData(resultSets[5]).RetrieveAsViewers();
			// The null-conditional lets skill records be built before the missing-data check
			// below; a missing goal setting yields an empty related-skill list.
			var viewers = new RubricExecutiveSkillModel().SupplyData(resultSets[6]).RetrieveAsRecords(coachingGoalSetting?.relatedExecutiveSkills ?? Array.Empty<int>());
			if (coachingGoalSetting == null || coachingSmallGoals == null || rewardPlan == null || studentDetailRecord == null) {
				status = ("F012", null);
				return null;
			}

			var latestSessionBrief = coachingSessionModel.RetrieveLatestSessionBrief();
			// Supervisors can only view. Anyone else edits until the goal setting has a
			// submission time, and gets LOCK after that, which Edit turns into EDIT.
			Common.Access access = SUPERVISOR_ID.Contains(Session.currentUserId)
				? Common.Access.VIEW
				: coachingGoalSetting.submissionTime == null
					? Common.Access.EDIT
					: Common.Access.LOCK;

			// Small goals are combined with the latest session brief, which is null when no
			// session exists yet.
			var smallGoals = CoachingSmallGoalModel.AsContext(coachingSmallGoals, latestSessionBrief);

			// hasGoalSettingPassed is true as soon as any latest session brief exists.
			var bothGoalContext = new BothGoalContext() {
				bigGoal = coachingGoalSetting.bigGoal,
				executiveSkillRecords = viewers,
				smallGoals = new(smallGoals),
				access = access,
				isSettingGoal = true,
				hasGoalSettingPassed = latestSessionBrief != null
			};

			// The flags set after Create replace whatever Create produced, so timeline and goal
			// context agree on access and stage.
			var coachingTimelineContext = CoachingTimelineContext.Create(coachingGoalSetting, null, briefSessions);
			coachingTimelineContext.hasGoalSettingPassed = latestSessionBrief != null;
			coachingTimelineContext.access = access;

			return new GoalSettingAndPlanningRecord() {
				areaOfConcernIndex = coachingGoalSetting.areaOfConcernId - 1,
				rewardPlan = rewardPlan,
				remark = coachingGoalSetting.remark,
				studentBrief = Session.studentBriefs[studentId],
				studentDetailRecord = studentDetailRecord,
				areaOfConcernViewers = areaOfConcernViewers,
				bothGoalContext = bothGoalContext,
				coachingTimelineContext = coachingTimelineContext
			};
		}

		public (string, string) Save(GoalSettingAndPlanningRecord goalSettingAndPlanningRecord, bool withSubmission = false) {
			// Keys must exist before encryption, so any missing ones are generated first; nothing
			// is cached yet.
			StudentRecovery[] pendingStudentRecoverys = GenerateStudentKeyWhenNeeded(out byte[][] pendingStudentKeys);
			CoachingGoalSetting cgs = new CoachingGoalSettingModel()
				.GenerateSingle(goalSettingAndPlanningRecord, studentKeys[SEQUENCE_PLANNING - SEQUENCE_PLANNING] ?? pendingStudentKeys[SEQUENCE_PLANNING - SEQUENCE_PLANNING]);
			CoachingSmallGoal[] smallGoals = new CoachingSmallGoalModel()
				.Generate(studentId, goalSettingAndPlanningRecord.bothGoalContext.smallGoals, studentKeys[SEQUENCE_SMALLGOAL - SEQUENCE_PLANNING] ?? pendingStudentKeys[SEQUENCE_SMALLGOAL - SEQUENCE_PLANNING]);
			CoachingRewardPlan newRewardPlan = new CoachingRewardPlanModel()
				.GenerateSingle(goalSettingAndPlanningRecord, studentKeys[SEQUENCE_REWARDPLAN - SEQUENCE_PLANNING] ?? pendingStudentKeys[SEQUENCE_REWARDPLAN - SEQUENCE_PLANNING]);
			CoachingSession[] futureSessions = new CoachingSessionModel().RetrieveFuture(studentId, goalSettingAndPlanningRecord.coachingTimelineContext);

			// An empty small goal array makes Max throw before any command is sent; the delete
			// uses the highest id to drop small goals beyond it.
			var commands = new List<Command>(9) {
				CoachingGoalSettingModel.UpsertCommand(cgs, withSubmission),
				CoachingSmallGoalModel.UpsertCommand(smallGoals),
				CoachingSmallGoalModel.UpsertDeleteCommand(studentId, smallGoals.Max(c => c.smallGoalId)),
				CoachingRewardPlanModel.UpsertCommand(newRewardPlan),
				CoachingSessionModel.SelectCoreCommand(studentId),
				CoachingSessionModel.DeleteCommand(studentId, futureSessions),
				CoachingSessionModel.UpsertCommand(futureSessions),
			};

			// Recovery records are sent only when keys were generated, in the same batch as the
			// data they encrypt.
			if (pendingStudentRecoverys != null) {
				commands.AddRange(StudentRecoveryModel.UpsertCommands(pendingStudentRecoverys));
			}

			var agent = new RepositoryAgent(commands);
			var status = agent.Execute(false);

			if (!status.IsSuccess()) return status;

			// If the batch fails, generated keys are dropped and the next Save generates new ones,
			// so no key is cached without its recovery records being written.
			for (int i = 0; i < SEQUENCES.Length; i++) {
				// pendingStudentKeys is null when nothing was generated, and the null-conditional
				// then yields null for every slot.
				var pendingStudentKey = pendingStudentKeys?[i];
				if (pendingStudentKey != null) {
					studentKeys[i] = pendingStudentKey;
					Session.studentKeys[new(studentId, SEQUENCES[i])] = pendingStudentKey;
				}
			}

			return status;
		}

		public (string, string) Update(GoalSettingAndPlanningRecord goalSettingAndPlanningRecord) {
			// Update never generates keys, so it refuses to run unless Retrieve-side keys exist
			// for all three sequences.
			if (studentKeys[0] == null || studentKeys[1] == null || studentKeys[2] == null) {
				throw new InvalidOperationException("Student keys must exist when updating!");
			}

			CoachingGoalSetting cgs = new CoachingGoalSettingModel()
				.GenerateSingle(goalSettingAndPlanningRecord, studentKeys[SEQUENCE_PLANNING - SEQUENCE_PLANNING]);
			CoachingSession[] futureSessions = new CoachingSessionModel().RetrieveFuture(studentId, goalSettingAndPlanningRecord.coachingTimelineContext);
			// An empty future-session array throws here; its first id marks where rollback starts.
			int firstFutureSessionId = futureSessions[0].sessionId;

			// Plan, evaluation and reward plan rows from the first future session onward are
			// deleted alongside rescheduling.
			var commands = new List<Command>(10) {
				CoachingGoalSettingModel.UpdateCommand(cgs),
				CoachingSessionModel.SelectCoreCommand(studentId),
				CoachingSessionModel.DeleteCommand(studentId, futureSessions),
				CoachingSessionModel.UpsertCommand(futureSessions),
				CoachingPlanModel.DeleteCommand(studentId, firstFutureSessionId),
				CoachingEvaluationModel.DeleteCommand(studentId, firstFutureSessionId),
				CoachingRewardPlanModel.DeleteCommand(studentId, firstFutureSessionId)
			};

			// Commands that revert temporary small goals from that session onward run last in the
			// batch.
			commands.AddRange(CoachingSmallGoalModel.RevertTemporaryCommands(studentId, firstFutureSessionId));

			var agent = new RepositoryAgent(commands);
			return agent.Execute(false);
		}

		/// <summary>
		/// Returns null and sets pendingStudentKeys to null when all three keys exist. Otherwise
		/// only slots with no key get a new random key of AES_KEY_SIZE bytes; if only sequence 22
		/// lacks one, the result is [null, newKey, null].
		/// </summary>
		private StudentRecovery[] GenerateStudentKeyWhenNeeded(out byte[][] pendingStudentKeys) {
			bool missingSomeKey = studentKeys.Any((k) => k == null);
			if (!missingSomeKey) {
				pendingStudentKeys = null;
				return null;
			}

			int currentUserId = Session.currentUserId;
			// Supervisors cannot create keys, so a Save by a supervisor with any key missing
			// throws.
			if (SUPERVISOR_ID.Contains(currentUserId)) throw new UnauthorizedAccessException("Only coach can generate student key!");

			int sequenceCount = SEQUENCES.Length;
			pendingStudentKeys = new byte[sequenceCount][];

			var studentRecoveryModel = new StudentRecoveryModel() {
				allPublicKeys = Session.allPublicKeys
			};

			for (int i = 0; i < sequenceCount; i++) {
				if (studentKeys[i] == null) {
					EncryptionEngine.GenerateRandomBytes(EncryptionEngine.AES_KEY_SIZE, out byte[] newKey);
					pendingStudentKeys[i] = newKey;
					// Recovery records are prepared per new key using every public key in the
					// session.
					studentRecoveryModel.PrepareStudentKeyRecoverys(studentId, SEQUENCES[i], currentUserId, newKey);
				}
			}

			return studentRecoveryModel.data;
		}

	}
}
