/*
 * Holds the editable state of one coaching session for data binding: its date, token counts, text
 * fields, and the earlier dates that the new date is checked against. Error properties recompute
 * their flag bits on every read, and their setters ignore the value and only raise PropertyChanged
 * so that bound validators read them again. Changing sessionDate passes the date to the small
 * goals in bothGoalContext, or passes null when any date check fails. The token text setters
 * update the counts and notify the balance and its error.
 */
using ECOPES.Entity;
using ECOPES.Model.Utility;
using ECOPES.Record.Abstract;
using ECOPES.Record.Coaching;
using ECOPES.Record.Student;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace ECOPES.Record._ViewModel
{
	public class CoachingSessionContext : IRewardPlanRecord, INotifyPropertyChanged
	{
		private DateTime? _sessionDate;
		private int _sessionDateError;

		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit0), ErrorMessage = "E421")]
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit1), ErrorMessage = "E422")]
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit2), ErrorMessage = "E423")]
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit3), ErrorMessage = "E424")]
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit4), ErrorMessage = "E441")]
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit5), ErrorMessage = "E448")]
		public int sessionDateError
		{
			get
			{
				// Each read starts from zero, so bits from an earlier date never linger. A null
				// date returns 1 at once and skips every later check. In C#, comparing against a
				// null reference date is false, so a missing earlier session or date adds no bit.
				// Example: a REGULAR date set to tomorrow, with the last regular coaching last
				// week, gives 0b000010 = 2.
				_sessionDateError = 0;

				if (_sessionDate is null) return _sessionDateError = 1;
				if (_sessionDate > System.DateTime.Today)
				{
					_sessionDateError |= 0b000010;
				}
				if (_sessionDate < lastCoachingSession?.sessionDate)
				{
					_sessionDateError |= 0b000100;
				}
				if (sessionType == SessionType.REGULAR && _sessionDate <= lastRegularCoachingDate)
				{
					_sessionDateError |= 0b001000;
				}
				if (sessionType == SessionType.INTERIM && _sessionDate <= lastInterimEvaluationDate)
				{
					_sessionDateError |= 0b010000;
				}
				// FINAL uses < where INTERIM uses <=, so a final evaluation may fall on the same
				// day as the last interim evaluation, but an interim evaluation may not.
				if (sessionType == SessionType.FINAL && _sessionDate < lastInterimEvaluationDate)
				{
					_sessionDateError |= 0b100000;
				}
				return _sessionDateError;
			}
			set => OnPropertyChanged(nameof(sessionDateError));
		}

		public System.DateTime? sessionDate
		{
			get => _sessionDate;
			set
			{
				// The field is stored before the error is read, because sessionDateError works
				// from _sessionDate.
				_sessionDate = value;
				OnPropertyChanged(nameof(sessionDateError));
				// The errors are worked out for the new date; goals receive the date only when it
				// has none.
				var refinedSessionDate = sessionDateError == 0 ? value : null;

				// bothGoalContext must be set before the date changes. The loop stops at the first
				// small goal that is not a CoachingSessionSmallGoalContext, so any goals after it
				// keep their old date.
				foreach (var goalContext in bothGoalContext.smallGoals)
				{
					if (!(goalContext is CoachingSessionSmallGoalContext sessionSmallGoal)) break;
					sessionSmallGoal.sessionDate = refinedSessionDate;
				}
			}
		}

		[Required(ErrorMessage = "E429")]
		[RegularExpression("^[0-9]{1,3}$", ErrorMessage = "E429")]
		public string tokenEarnedString { get => tokenEarned.ToString(); set { tokenEarned = int.TryParse(value, out int t) ? t : tokenEarned; OnPropertyChanged(); OnPropertyChanged(nameof(tokenBalance)); OnPropertyChanged(nameof(tokenBalanceError)); } }

		[Required(ErrorMessage = "E431")]
		[RegularExpression("^[0-9]{1,3}$", ErrorMessage = "E431")]
		public string tokenRedeemedString { get => tokenRedeemed.ToString(); set { tokenRedeemed = int.TryParse(value, out int t) ? t : tokenRedeemed; OnPropertyChanged(); OnPropertyChanged(nameof(tokenBalance)); OnPropertyChanged(nameof(tokenBalanceError)); } }

		[MaxLength(3000, ErrorMessage = "E427")]
		public string evaluation { get; set; } = "";

		[MaxLength(3000, ErrorMessage = "E427")]
		public string anticipation { get; set; } = "";

		[MaxLength(3000, ErrorMessage = "E427")]
		public string futurePlan { get; set; } = "";

		[MaxLength(3000, ErrorMessage = "E427")]
		public string remark { get; set; } = "";

		[MaxLength(1500, ErrorMessage = "E408")]
		public string rewardPlan { get; set; } = "";

		public int tokenEarned { get; private set; }
		public int tokenRedeemed { get; private set; }

		public StudentBrief studentBrief { get;  set; }
		public StudentDetailRecord studentDetailRecord { get;  set; }

		public int sessionId { get; private set; }
		public SessionType sessionType { get; private set; }
		public int studentId => studentBrief.id;
		public DateTime? submissionTime { get; private set; }

		public CoachingSessionBrief[] viewableSessionBriefs { get; set; }

		public CoachingSessionRecord lastCoachingSession { get; set; }
		public DateTime? lastRegularCoachingDate { get; set; }
		public DateTime? lastInterimEvaluationDate { get; set; }
		public int sessionIndex => sessionId - 1;
		public CoachingSessionBrief nextEvaluationSession { get; set; }
		/// <summary>
		/// Example: a next evaluation at session 12 while this is session 10 gives 2.
		/// isNextEvaluationShown also needs the next session to be non-REGULAR and the distance to
		/// be 1 to 3. nextEvaluationSession must not be null.
		/// </summary>
		public int nextEvaluationDistance => nextEvaluationSession.sessionId - sessionId;

		public bool isNextEvaluationShown
		{
			get => nextEvaluationSession.sessionType != SessionType.REGULAR && 0 < nextEvaluationDistance && nextEvaluationDistance < 4;
		}

		public BothGoalContext bothGoalContext { get; set; }
		public CoachingTimelineContext coachingTimelineContext { get; set; }

		public int tokenPrevious { get; private set; }
		/// <summary>
		/// Example: 10 tokens carried in, 5 earned and 12 redeemed gives "3". Carrying 2, earning 0
		/// and redeeming 5 gives "-3", which makes tokenBalanceError 1.
		/// </summary>
		public string tokenBalance { get => (tokenPrevious + tokenEarned - tokenRedeemed).ToString(); }

		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit0), ErrorMessage = "E432")]
		public int tokenBalanceError
		{
			get => (tokenPrevious + tokenEarned - tokenRedeemed) >= 0 ? 0 : 1; set => OnPropertyChanged();
		}

		public DateTime minCalendarSessionDate
		{
			get
			{
				// Returns the later of two bounds. The first is the last session's date, or
				// Session.MIN_DATE when there is none. The second depends on the type: the day
				// after the last regular coaching for REGULAR, the last interim date itself for
				// FINAL, and the day after it otherwise. A missing type date becomes
				// DateTime.MinValue, so the first bound wins. Example: last session on day 3 and
				// last regular on day 5 gives day 6.
				var sessionDateRef = lastCoachingSession?.sessionDate ?? Session.MIN_DATE;
				var sessionTypeDateRef = sessionType == SessionType.REGULAR ? lastRegularCoachingDate?.AddDays(1) ?? DateTime.MinValue
					: sessionType == SessionType.FINAL ? lastInterimEvaluationDate ?? DateTime.MinValue : lastInterimEvaluationDate?.AddDays(1) ?? DateTime.MinValue;

				return sessionDateRef > sessionTypeDateRef ? sessionDateRef : sessionTypeDateRef;
			}
		}

		public DateTime? firstSessionDate { get; set; }
		public ToolCategoryDetailRecord[] toolCategoryDetailRecords { get; set; }

		public bool isEditing => bothGoalContext.access == Record.Common.Access.EDIT;
		public bool isNotEditing => !isEditing;
		public bool isViewing => bothGoalContext.access == Record.Common.Access.VIEW;
		public bool isDraft => !submissionTime.HasValue;
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
