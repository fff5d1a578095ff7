/*
 * Builds repository commands for a student's small goals and converts between encrypted entities
 * and plain records and contexts. Goals are numbered 1..n per student without gaps: Generate and
 * GeneratePartially check this numbering before encrypting, and DeleteCommands renumbers the later
 * goals after a removal. Each goal stores the session that created it and the session that
 * discontinued it, with Int32.MaxValue marking a goal that is still open; RevertTemporaryCommands
 * relies on that marker. The model holds an array in data, which Retrieve decrypts, and its datum
 * member throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ECOPES.Entity;
using ECOPES.Record;
using ECOPES.Record.Coaching;
using ECOPES.Record._ViewModel;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Repository;






namespace ECOPES.Model.Coaching
{
	public class CoachingSmallGoalModel : IBaseModel<CoachingSmallGoal, CoachingSmallGoalModel>
	{
		public CoachingSmallGoal[] data { get; set; }






		#region Data Manipulation

		/// <summary>
		/// Without untilSessionId all of the student's goals are returned; with it, goals created
		/// after that session are left out.
		/// </summary>
		public static Command SelectCommand(int studentId, int? untilSessionId = null)
		{ return new Command(Manipulations.Find<CoachingSmallGoal>, $" $.studentId = {studentId} " + (untilSessionId != null ? $" AND $.createdSessionId <= {untilSessionId} " : "")); }

		public static Command UpsertCommand(CoachingSmallGoal[] coachingSmallGoals)
		{ return Command.Create(Manipulations.Upsert<CoachingSmallGoal>, null, coachingSmallGoals); }

		/// <summary>
		/// Removes goals numbered above maxSmallGoalId, so after a shorter list of 3 goals is
		/// upserted, old goals 4 and 5 are dropped.
		/// </summary>
		public static Command UpsertDeleteCommand(int studentId, int maxSmallGoalId)
		{ return new Command(Manipulations.Delete<CoachingSmallGoal>, $" $.studentId = {studentId} AND $.smallGoalId > {maxSmallGoalId} "); }

		public static Command[] UpdateCommands(int studentId, params CoachingSmallGoalRecord[] coachingSmallGoalRecords)
		{
			int rs_length = coachingSmallGoalRecords.Length;
			var commands = new Command[rs_length];
			for (int i = 0; i < rs_length; ++i)
			{
				var r = coachingSmallGoalRecords[i];
				// Dates and continuity go in as parameters, with continuity as its enum name,
				// while the discontinued session id is written into the text. Each record gets its
				// own command because the WHERE clause targets a single _id.
				commands[i] = Command.Create(Manipulations.Update<CoachingSmallGoal>, $" SET {{startDate: @0, proposedStartDate: @1, discontinuedSessionId: {r.discontinuedSessionId}, continuity: @2}} WHERE $._id = {GetId(studentId, r.smallGoalId)} ", new object[] { r.startDate, r.proposedStartDate, r.continuity.ToString() });
			}
			return commands;
		}

		public static Command UpdateTextCommand(CoachingSmallGoal coachingSmallGoal)
		{
			// Only the ciphertext and its initialization vector change; the entity's id is bound
			// as @0.
			string cmd_str = " SET {smallGoal_aes: @1, aesInitialVector: @2} WHERE $._id = @0 ";
			var cmd_args = new object[] {
					coachingSmallGoal.id,
					coachingSmallGoal.smallGoal_aes, coachingSmallGoal.aesInitialVector,
			};
			return Command.Create(Manipulations.Update<CoachingSmallGoal>, cmd_str, cmd_args);
		}

		public static Command InsertCommand(CoachingSmallGoal coachingSmallGoal)
		{ return Command.Create(Manipulations.Insert<CoachingSmallGoal>, null, coachingSmallGoal); }

		/// <summary>
		/// Runs as one batch: delete the goal, shift every later goal down by one so numbering
		/// stays gapless from 1, then check the shifted count. For goals 1..5 deleting 3 leaves
		/// 1..4, and succeedingSmallGoalsCount must be 2. The _id follows smallGoalId and an update
		/// cannot change it, so the later goals are read, deleted and inserted again.
		/// </summary>
		public static Command[] DeleteCommands(int studentId, int smallGoalId, int succeedingSmallGoalsCount)
		{
			// The Find command fills this list through Option.result, and it stays empty until
			// that command has run. The Insert below reads it through a deferred LINQ query.
			var succeedingSmallGoals = new List<object>();
			// The Find and the Delete share this one lazy parameter pair, so both select the same
			// later goals.
			var succeeding = new Lazy<IEnumerable<object>>(() => new object[] { studentId, smallGoalId });
			return new Command[] {
					new Command(Manipulations.Delete<CoachingSmallGoal>, $" $._id = {GetId(studentId, smallGoalId)} "),
					new Command(Manipulations.Find<CoachingSmallGoal>, " $.studentId = @0 AND $.smallGoalId > @1 ", succeeding, new Option { result = succeedingSmallGoals }),
					new Command(Manipulations.Delete<CoachingSmallGoal>, " $.studentId = @0 AND $.smallGoalId > @1 ", succeeding),
					Command.Create(Manipulations.Insert<CoachingSmallGoal>, null, succeedingSmallGoals.Cast<CoachingSmallGoal>().Select(g => (object)g.With(o => o.smallGoalId--))),
					new Command(Manipulations.SQL<object>, "SELECT 1;", null, new Option{ fromPrevious = (r, i) => VerifyQuantity(r, i - 1, succeedingSmallGoalsCount) }),
			};
		}

		public static Command[] RevertTemporaryCommands(int studentId, int nextSessionId)
		{
			// Removes the goals that were created in the session being reverted.
			var deleteCommand = new Command(Manipulations.Delete<CoachingSmallGoal>, $" $.studentId = {studentId} AND $.createdSessionId = {nextSessionId} ");
			// Goals discontinued in that session are reopened with the Int32.MaxValue marker. This
			// runs before the next command so that reopened goals also have their proposals
			// cleared.
			var reopenCommand = Command.Create(Manipulations.Update<CoachingSmallGoal>, $" SET {{discontinuedSessionId: {Int32.MaxValue}}} WHERE $.studentId = {studentId} AND $.discontinuedSessionId = {nextSessionId} ", (IEnumerable<object>)null);
			// Clears the proposed start date and resets continuity to NIL on every open goal of
			// the student.
			var clearProposalCommand = Command.Create(Manipulations.Update<CoachingSmallGoal>, $" SET {{proposedStartDate: null, continuity: @0 }} WHERE $.studentId = {studentId} AND $.discontinuedSessionId = {Int32.MaxValue} ", new object[] { Continuity.NIL.ToString() });

			return new Command[] { deleteCommand, reopenCommand, clearProposalCommand };
		}

		public static Command DeleteCommand(int studentId)
		{ return new Command(Manipulations.Delete<CoachingSmallGoal>, $" $.studentId = {studentId} "); }

		public static Command DeleteBulkCommand(int studentsSetNumber)
		{
			var options = new Option
			{
				fromPrevious = (p, _) => StudentDetailModel.UsePreviousStudents(p, studentsSetNumber)
			};
			return new Command(Manipulations.Delete<CoachingSmallGoal>, $" $.studentId IN ", null, options);
		}

		private static string VerifyQuantity(List<object[]> resultSets, int setNumber, int succeedingSmallGoalsCount)
		{
			// The result set must hold exactly one value, and that value is cast to Int32;
			// otherwise an exception is thrown before the comparison.
			if ((Int32)resultSets[setNumber].Single() != succeedingSmallGoalsCount)
				throw new DataIntegrityException($"Mismatch in quantity of succeeding small goals!");
			else
				return string.Empty;
		}

		private static int GetId(int studentId, int smallGoalId)
		{
			// Small goals pass 0 as the session part of the shared plan id.
			return CoachingPlan.GetId(studentId, 0, smallGoalId);
		}

		#endregion Data Manipulation





		#region IBaseModel
		public CoachingSmallGoal[] Generate(int studentId, IList<CoachingSmallGoalContext> coachingSmallGoalContexts, byte[] exactKey)
		{
			if (exactKey == null)
				throw new ArgumentNullException($"Exact key is null!");

			if ((coachingSmallGoalContexts == null) || (coachingSmallGoalContexts.Count == 0))
				throw new ArgumentNullException($"Coaching small goal contexts must not be empty!");

			// Ids must be exactly 1, 2, ... n in list order, so [1, 2, 4] or [2, 1] are rejected.
			if (!(coachingSmallGoalContexts.Select(c => c.smallGoalId).SequenceEqual(Enumerable.Range(1, coachingSmallGoalContexts.Count))))
				throw new InvalidOperationException("Small goal IDs must be in sequence!");

			// Skipping the first name keeps studentId out of the copy, since the argument sets it.
			var PROPERTY_NAMES_USED = PROPERTY_NAMES.Skip(1).ToArray();
			var coachingSmallGoals = coachingSmallGoalContexts.Select(c => c
				.CopyPropertiesTo(new CoachingSmallGoal { studentId = studentId }, PROPERTY_NAMES_USED)
				.EncryptFrom(c, exactKey));
			return data = coachingSmallGoals.ToArray();
		}

		public CoachingSmallGoal[] GeneratePartially(int studentId, int startingId, IEnumerable<CoachingSessionSmallGoalContext> coachingSessionSmallGoalContexts, byte[] exactKey)
		{
			if (exactKey == null)
				throw new ArgumentNullException($"Exact key is null!");

			if (coachingSessionSmallGoalContexts.Any(o => o.studentId != studentId))
				throw new ArgumentException("All coachingSessionSmallGoalContext must have the same student ID.");

			// Ids must continue from startingId without gaps: with startingId 4 and three contexts
			// they must be 4, 5 and 6.
			if (!(coachingSessionSmallGoalContexts.Select(c => c.smallGoalId).SequenceEqual(Enumerable.Range(startingId, coachingSessionSmallGoalContexts.Count()))))
				throw new InvalidOperationException("Small goal IDs must be in sequence!");

			// Each new goal takes its proposed start date as its real start date, and its text is
			// encrypted from the context.
			var coachingSmallGoals = coachingSessionSmallGoalContexts.Select(g => new CoachingSmallGoal
			{
				studentId = studentId,
				smallGoalId = g.smallGoalId,
				createdSessionId = g.createdSessionId,
				startDate = g.proposedStartDate.Value,
			}.EncryptFrom(g, exactKey));
			return data = coachingSmallGoals.ToArray();
		}

		public static CoachingSmallGoalRecord[] GenerateUpdate(int studentId, IEnumerable<CoachingSessionSmallGoalContext> coachingSessionSmallGoalContexts)
		{
			if (coachingSessionSmallGoalContexts.Any(g => g.studentId != studentId))
				throw new ArgumentException("All coachingSessionSmallGoalContext must have the same student ID.");

			// Big goals are skipped. The proposed start date becomes startDate and is then
			// cleared, and CONTINUING is stored back as NIL while other continuity values are
			// kept.
			var coachingSmallGoalRecords = coachingSessionSmallGoalContexts.Where(g => !g.isBigGoal).Select(g => new CoachingSmallGoalRecord
			{
				studentId = studentId,
				smallGoalId = g.smallGoalId,
				startDate = g.proposedStartDate.Value, proposedStartDate = null,
				continuity = (g.continuity == Continuity.CONTINUING) ? Continuity.NIL : g.continuity,
				discontinuedSessionId = g.discontinuedSessionId,
			});
			return coachingSmallGoalRecords.ToArray();
		}

		public CoachingSmallGoalRecord[] Retrieve(byte[] exactKey)
		{
			if (data == null)
				throw new InvalidOperationException($"Supply data in `{nameof(CoachingSmallGoalModel)}` first!");

			// Decrypts every held goal into records, copying the same property list that the copy
			// steps use.
			return data.DecryptAll(exactKey, new CoachingSmallGoalRecord[0], PROPERTY_NAMES, r => r.smallGoalId);
		}

		public static (string message, string details) CreateInstantly(CoachingSmallGoalRecord coachingSmallGoalRecord)
		=> RepositoryAgent.Run(
			InsertCommand(
				coachingSmallGoalRecord.CopyPropertiesTo(new CoachingSmallGoal(), PROPERTY_NAMES)
			)
		);

		public static (string message, string details) UpdateText(CoachingSessionSmallGoalContext coachingSessionSmallGoalContext)
		{
			int studentId = coachingSessionSmallGoalContext.studentId;
			var exactKey = Session.studentKeys[(studentId, CoachingSmallGoal.KEY_SEQUENCE)];

			var coachingSmallGoalRecord = new CoachingSmallGoalRecord { smallGoal = coachingSessionSmallGoalContext.smallGoal };
			// A fresh record that carries only the text is encrypted with the student's small-goal
			// key, so the update changes nothing else.
			var entity = new CoachingSmallGoal { studentId = studentId, smallGoalId = coachingSessionSmallGoalContext.smallGoalId }.EncryptFrom(coachingSmallGoalRecord, exactKey);
			return RepositoryAgent.Run(UpdateTextCommand(entity));
		}

		public static (string message, string details) UpdatePartially(CoachingSessionSmallGoalContext coachingSessionSmallGoalContext)
		{
			CoachingSmallGoalRecord r = coachingSessionSmallGoalContext.CopyPropertiesTo(new CoachingSmallGoalRecord(), PROPERTY_NAMES);
			// The record's studentId and smallGoalId together pick the _id that the update
			// targets.
			return RepositoryAgent.Run(UpdateCommands(r.studentId, r)[0]); // will only be one
		}

        public static (string message, string details) DeleteOne(CoachingSessionSmallGoalContext coachingSessionSmallGoalContext)
        {
			int studentId = coachingSessionSmallGoalContext.studentId, smallGoalId = coachingSessionSmallGoalContext.smallGoalId;
			// The expected count comes from the parent's in-memory goal list, so if the stored
			// goals differ from it, the check at the end of the batch throws.
			int succeedingSmallGoalsCount = coachingSessionSmallGoalContext.parent.smallGoals.Count(o => (o.smallGoalId > smallGoalId));

			var repositoryAgent = new RepositoryAgent(DeleteCommands(studentId, smallGoalId, succeedingSmallGoalsCount));
			return repositoryAgent.Execute(false);
        }
		#endregion IBaseModel





		#region PROPERTY OPERATIONS
		public CoachingSmallGoalModel SupplyData(IEnumerable<Object> data)
		{
			this.data = data.Cast<CoachingSmallGoal>().ToArray();
			return this;
		}

		CoachingSmallGoal IBaseModel<CoachingSmallGoal, CoachingSmallGoalModel>.datum { get => throw new NotImplementedException($"Use `data` only!"); }
		#endregion PROPERTY OPERATIONS


		#region UTILITY METHODS

		public static CoachingSmallGoalContext[] AsContext(CoachingSmallGoalRecord[] coachingSmallGoalRecords, CoachingSessionBrief latestSessionBrief)
		{
			// A missing latest session puts no limit on the creation session.
			var maxSessionId = (latestSessionBrief == null) ? Int32.MaxValue : latestSessionBrief.sessionId;
			var coachingSmallGoalContexts = coachingSmallGoalRecords.Where(g => g.createdSessionId <= maxSessionId).Select(g => CoachingSmallGoalContext.Create(g, latestSessionBrief)).ToArray();
			var count = coachingSmallGoalContexts.Length;
			// Only the last kept goal is flagged. With latest session 3 and goals created in
			// sessions 1, 2 and 4, goal 4 is dropped and goal 2 is flagged.
			if (count > 0)
				coachingSmallGoalContexts[count - 1].isLastInSequence = true;

			return coachingSmallGoalContexts;
		}

        #endregion UTILITY METHODS

		/// <summary>
		/// Order matters: studentId has to stay first because Generate skips the first entry.
		/// </summary>
		private static readonly string[] PROPERTY_NAMES = new string[] { "studentId", "smallGoalId", "startDate", "proposedStartDate", "createdSessionId", "discontinuedSessionId", "continuity" };
    }
}
