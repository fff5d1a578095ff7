/*
 * Builds repository commands for a student's encrypted reward plans, and holds one plan per model
 * instance in datum. Plans are keyed by student and session. The select loads the current
 * session's plan together with the plan of the latest earlier interim session, and SupplyData then
 * keeps the one with the higher session. GenerateSingle or SupplyData must fill datum before
 * Retrieve decrypts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ECOPES.Entity;
using ECOPES.Record;
using ECOPES.Record.Abstract;
using ECOPES.Record._ViewModel;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Repository;






namespace ECOPES.Model.Coaching
{
	public class CoachingRewardPlanModel : IBaseModel<CoachingRewardPlan, CoachingRewardPlanModel>
	{
		public CoachingRewardPlan datum { get; set; }






		#region Data Manipulation

		public static Command SelectCommand(int studentId)
		{ return new Command(Manipulations.Find<CoachingRewardPlan>, $" $.studentId = {studentId} "); }

		public static Command SelectCommand(int studentId, List<object> allSessions, int currentSessionId)
		{ return new Command(Manipulations.Find<CoachingRewardPlan>, $" $.studentId = {studentId} AND ($.sessionId = {currentSessionId} OR $.sessionId = @0) ", GetLastRewardPlanId(allSessions, currentSessionId)); }

		public static Command UpsertCommand(CoachingRewardPlan coachingRewardPlan)
		{ return Command.Create(Manipulations.Upsert<CoachingRewardPlan>, null, coachingRewardPlan); }

		public static Command DeleteCommand(int studentId, int sessionId)
		{ return new Command(Manipulations.Delete<CoachingRewardPlan>, $" $._id = {GetId(studentId, sessionId)} "); }

		public static Command DeleteCommand(int studentId)
		{ return new Command(Manipulations.Delete<CoachingRewardPlan>, $" $.studentId = {studentId} "); }

		public static Command DeleteBulkCommand(int studentsSetNumber)
		{
			var options = new Option
			{
				fromPrevious = (p, _) => StudentDetailModel.UsePreviousStudents(p, studentsSetNumber)
			};
			// The condition ends at IN because the fromPrevious callback supplies the student list
			// from an earlier command's results.
			return new Command(Manipulations.Delete<CoachingRewardPlan>, $" $.studentId IN ", null, options);
		}

		private static Lazy<IEnumerable<object>> GetLastRewardPlanId(List<object> allSessions, int currentSessionId)
		{
			return new Lazy<IEnumerable<object>>(() =>
			{
				// Only interim sessions before the current one count; when there are none the
				// parameter becomes 0 instead of null.
				var lastSession = allSessions.Cast<CoachingSession>().Where(s => ((s.sessionId < currentSessionId) && (s.sessionType == SessionType.INTERIM))).OrderBy(s => s.sessionId).LastOrDefault();
				return new List<object>(1) { lastSession?.sessionId ?? 0 };
			});
		}

		private static int GetId(int studentId, int sessionId)
		{
			// Reward plans fill the session part of the shared plan id and pass 0 as the third
			// part, where small goals pass 0 for the session.
			return CoachingPlan.GetId(studentId, sessionId, 0);
		}

		#endregion Data Manipulation





		#region IBaseModel
		public CoachingRewardPlan GenerateSingle(IRewardPlanRecord rewardPlanRecord, byte[] exactKey)
		{ return datum = rewardPlanRecord.CopyPropertiesTo(new CoachingRewardPlan(), PROPERTY_NAMES).EncryptFrom(rewardPlanRecord, exactKey); }

		public string Retrieve(byte[] exactKey)
		{
			if (datum == null)
				throw new InvalidOperationException($"Supply data in `{nameof(CoachingRewardPlanModel)}` first!");

			return datum.DecryptOne(exactKey);
		}

		public static (string message, string details) SavePartially(CoachingSessionContext coachingSessionContext)
		{
			int studentId = coachingSessionContext.studentBrief.id;
			// Reward plans use their own key sequence, separate from the small goals' one.
			var exactKey = Session.studentKeys[(studentId, CoachingRewardPlan.KEY_SEQUENCE)];

			var coachingRewardPlan = new CoachingRewardPlan { studentId = studentId, sessionId = coachingSessionContext.sessionId }
				.EncryptFrom(coachingSessionContext, exactKey);

			return RepositoryAgent.Run(UpsertCommand(coachingRewardPlan));
		}
		#endregion IBaseModel





		#region PROPERTY OPERATIONS
		public CoachingRewardPlanModel SupplyData(IEnumerable<Object> data)
		{
			var coachingRewardPlans = data.Cast<CoachingRewardPlan>().ToArray();
			// Zero rows give an empty plan, and one row is kept as it is.
			if (coachingRewardPlans.Length < 2)
				this.datum = coachingRewardPlans.SingleOrDefault() ?? new CoachingRewardPlan();
			else
			{
				// With two rows the higher session id wins, so the current session's plan replaces
				// the one carried over from the interim session; Single throws if two rows share
				// that id.
				var sessionId = coachingRewardPlans.Max(p => p.sessionId);
				this.datum = coachingRewardPlans.Single(p => p.sessionId == sessionId);
			}
			return this;
		}

		CoachingRewardPlan[] IBaseModel<CoachingRewardPlan, CoachingRewardPlanModel>.data { get => throw new NotImplementedException($"Use `datum` only!"); }
		#endregion PROPERTY OPERATIONS

		private static readonly string[] PROPERTY_NAMES = new string[] { "studentId", "sessionId" };
	}
}
