/*
 * Drives the coaching timeline editor. It holds the estimated and actual session counts, an
 * optional interval, and the session briefs shown in four pages of 20. A private Stage moves
 * through the total-number, interval, customising and confirmed steps. changeTimelineStage sets
 * the stage from a command parameter, and both the stage and access setters raise PropertyChanged
 * for every flag that depends on them. Error properties recompute on each read, and their setters
 * only raise PropertyChanged. UpdateTimeline rebuilds the briefs through
 * CoachingSessionModel.GenerateOverall. Instances come from Create or from Blank.
 */
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Utility;
using ECOPES.Record.Common;
using ECOPES.Record.Coaching;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ECOPES.Record._ViewModel
{
	public class CoachingTimelineContext : INotifyPropertyChanged
	{
		private enum Stage { EDITING_TOTAL_NUMBER, CONFIRMED_TOTAL_NUMBER, EDITING_INTERVAL, CONFIRMED_INTERVAL, CUSTOMISING, CONFIRMED }

		/// <summary>
		/// MAX_QUANTITY equals four batches of BATCH_SIZE, which are the four pages built in
		/// coachingSessionBriefDictionary. BATCH_SIZE also caps the interval.
		/// </summary>
		private const int MIN_QUANTITY = 5, MAX_QUANTITY = 80, BATCH_SIZE = 20;

		private int _estimatedNumberOfSessions;
		private int _actualNumberOfSessions;
		private int _intervalNumberOfSessions;

		private Access _access;
		private Stage _stage;

		public static CoachingTimelineContext Blank { get; } = new CoachingTimelineContext(0, null);



		[Required(ErrorMessage = "E409")]
		[RegularExpression("^(?:[5-9]|[1-7][0-9]|80)$", ErrorMessage = "E409")]
		public string estimatedNumberOfSessions
		{
			get => _estimatedNumberOfSessions == 0 ? "" : _estimatedNumberOfSessions.ToString();
			// int.TryParse writes 0 into the field when parsing fails, so bad text reads back as
			// an empty string.
			set => _ = int.TryParse(value, out _estimatedNumberOfSessions);
		}

		public string actualNumberOfSessions
		{
			// Shown empty while it still equals the estimate, except during a final evaluation,
			// where the count is always shown.
			get => _actualNumberOfSessions == _estimatedNumberOfSessions && currentSessionType != SessionType.FINAL ? "" : _actualNumberOfSessions.ToString();
			set => _ = int.TryParse(value, out _actualNumberOfSessions);
		}

		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit0), ErrorMessage = "E415")]
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit1), ErrorMessage = "E416")]
		public int actualNumberOfSessionsError
		{
			get
			{
				// No checks apply until submissionTime is set. Bit 1 is set when the count does
				// not exceed the first brief's uneditableSessionId, or 0 when there are no briefs.
				// Example: uneditableSessionId 7 and a count of 6 gives 0b10 = 2, while a count of
				// 90 on its own gives 0b01 = 1.
				if (!hasActualNumberOfSessions) return default;

				int flags = default;
				if (_actualNumberOfSessions < MIN_QUANTITY || _actualNumberOfSessions > MAX_QUANTITY)
				{
					flags |= 0b01;
				}
				if (_actualNumberOfSessions <= (allCoachingSessionBriefs.FirstOrDefault()?.uneditableSessionId ?? 0))
				{
					flags |= 0b10;
				}
				return flags;
			}
			set => OnPropertyChanged();
		}



		public string intervalNumberOfSessions
		{
			get => _intervalNumberOfSessions == 0 ? "" : _intervalNumberOfSessions.ToString();
			set => _ = int.TryParse(value, out _intervalNumberOfSessions);
		}

		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit0), ErrorMessage = "E410")]
		public int intervalNumberOfSessionsError
		{
			get
			{
				// The interval must be 1 to BATCH_SIZE and also below the number of future briefs.
				// With 3 future briefs, an interval of 2 gives 0 but an interval of 3 gives 1.
				if (_intervalNumberOfSessions < 1 || _intervalNumberOfSessions > BATCH_SIZE) return 1;
				int futureSessionCount = allCoachingSessionBriefs.Count(s => s.isFuture);
				return _intervalNumberOfSessions >= futureSessionCount ? 1 : 0;
			}
			set => OnPropertyChanged();
		}



		private CoachingTimelineContext(int studentId, SessionType? currentSessionType)
		{
			this.studentId = studentId;
			this.currentSessionType = currentSessionType;
		}

		public static CoachingTimelineContext Create(CoachingGoalSettingRecord coachingGoalSettingRecord, SessionType? currentSessionType, CoachingSessionBrief[] coachingSessionBriefs)
		{
			if (coachingSessionBriefs is null) throw new System.ArgumentNullException("Coaching session briefs must not be null!");

			// studentId is filled from the goal-setting record's id, and the actual count starts
			// at the number of briefs. With no briefs the editor starts at EDITING_TOTAL_NUMBER.
			// Otherwise it starts at CONFIRMED with wasTimelineConfirmed set, which lets an
			// arrangement be confirmed straight from CONFIRMED_TOTAL_NUMBER.
			return new CoachingTimelineContext(coachingGoalSettingRecord.id, currentSessionType)
			{
				_estimatedNumberOfSessions = coachingGoalSettingRecord.estimatedSessions,
				_actualNumberOfSessions = coachingSessionBriefs.Length,
				submissionTime = coachingGoalSettingRecord.submissionTime,
				_stage = coachingSessionBriefs.Length == 0 ? Stage.EDITING_TOTAL_NUMBER : Stage.CONFIRMED,
				wasTimelineConfirmed = coachingSessionBriefs.Length != 0,
				allCoachingSessionBriefs = coachingSessionBriefs
			};
		}



		public bool willTimelineErrorIncludeInterim { get; set; }

		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit0), ErrorMessage = "E412")]
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit1), ErrorMessage = "E413")]
		public int timelineError
		{
			get
			{
				// Bit 0 is set when the first brief is not REGULAR; an empty array counts as
				// REGULAR. Bit 1 is checked only while willTimelineErrorIncludeInterim is true,
				// and this getter clears that flag. The interim check therefore covers a single
				// read, so set the flag and then raise timelineError.
				int flags = default;

				if ((allCoachingSessionBriefs.FirstOrDefault()?.sessionType ?? SessionType.REGULAR) != SessionType.REGULAR)
				{
					flags |= 0b01;
				}

				if (willTimelineErrorIncludeInterim)
				{
					if (0 == allCoachingSessionBriefs.Count(s => s.sessionType == SessionType.INTERIM))
					{
						flags |= 0b10;
					}
					willTimelineErrorIncludeInterim = false;
				}

				return flags;
			}
			set => OnPropertyChanged();
		}

		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit0), ErrorMessage = "E411")]
		public int stageError { get => _stage != Stage.CONFIRMED ? 1 : 0; set => OnPropertyChanged(); }



		public int studentId { get; }

		public SessionType? currentSessionType { get; }

		public int estimatedSessions => _estimatedNumberOfSessions;

		public CoachingSessionBrief[] allCoachingSessionBriefs { get; private set; } = System.Array.Empty<CoachingSessionBrief>();

		public System.Collections.Generic.Dictionary<int, CoachingSessionBrief[]> coachingSessionBriefDictionary
		{
			get
			{
				var dict = new System.Collections.Generic.Dictionary<int, CoachingSessionBrief[]>(4);
				for (int i = 0; i < 4; ++i)
				{
					// Rebuilt on every read, always with keys 0 to 3. For example, 45 briefs give
					// pages of 20, 20, 5 and 0, and any briefs past 80 fall outside every page.
					dict[i] = allCoachingSessionBriefs.Skip(i * BATCH_SIZE).Take(BATCH_SIZE).ToArray();
				}
				return dict;
			}
		}

		public System.DateTime? submissionTime { get; private set; }

		public bool hasGoalSettingPassed { get; set; }

		public bool wasTimelineConfirmed { private get; set; }



		public bool isEditing => _access == Access.EDIT;

		public bool isEditingOrLocked => _access == Access.EDIT || _access == Access.LOCK;

		public bool isNotEditing => _access != Access.EDIT;

		public bool isViewing => _access == Access.VIEW;

		public bool hasActualNumberOfSessions => submissionTime.HasValue;

		public bool isActualNumberOfSessionsShown => submissionTime.HasValue && (currentSessionType.HasValue || _actualNumberOfSessions != _estimatedNumberOfSessions);

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this is true in EDIT, or in LOCK before submission.
		/// </summary>
		public bool isSubmitEnabled => _access == Access.EDIT || _access == Access.LOCK && !submissionTime.HasValue;

		/// <summary>
		/// True for an empty timeline as well as when the last brief lies in the future.
		/// </summary>
		public bool isFinalEvaluationUnsubmitted => allCoachingSessionBriefs.LastOrDefault()?.isFuture ?? true;

		public bool isGoalSettingAndPlanning => currentSessionType == null;

		public bool isFinalEvaluation => currentSessionType == SessionType.FINAL;

		public bool isEstimatedNumberEnabled => _access != Access.VIEW && !submissionTime.HasValue;

		public bool isActualNumberEnabled => _access != Access.VIEW && currentSessionType == SessionType.INTERIM;

		public bool isTotalNumberReadonly => _access == Access.LOCK || _stage != Stage.EDITING_TOTAL_NUMBER;

		public bool isChangeNumberPanelShown => !submissionTime.HasValue || currentSessionType == SessionType.INTERIM;

		public bool isConfirmTotalNumberShown => _access == Access.EDIT && _stage == Stage.EDITING_TOTAL_NUMBER;

		public bool isChangeTotalNumberShown => _access == Access.EDIT && _stage != Stage.EDITING_TOTAL_NUMBER;

		public bool isIntervalShown => _stage == Stage.EDITING_INTERVAL || _stage == Stage.CONFIRMED_INTERVAL;

		public bool isSetIntervalEnabled => _stage == Stage.CONFIRMED_TOTAL_NUMBER || _stage == Stage.CUSTOMISING;

		public bool isCustomiseEnabled => _stage == Stage.CONFIRMED_TOTAL_NUMBER || _stage == Stage.EDITING_INTERVAL || _stage == Stage.CONFIRMED_INTERVAL;

		/// <summary>
		/// wasTimelineConfirmed lets an already saved timeline be confirmed again after only the
		/// total number is confirmed, without setting an interval or customising.
		/// </summary>
		public bool isConfirmArrangementEnabled => _stage == Stage.CONFIRMED_INTERVAL || _stage == Stage.CUSTOMISING || (wasTimelineConfirmed && _stage == Stage.CONFIRMED_TOTAL_NUMBER);

		public bool isEditingInterval => _stage == Stage.EDITING_INTERVAL;

		public bool isIntervalConfirmed => _stage == Stage.CONFIRMED_INTERVAL;

		public bool isCustomising => _stage == Stage.CUSTOMISING;

		public bool isArrangementConfirmed => _stage == Stage.CONFIRMED;

		public bool isTimelineEnabled => _access == Access.EDIT && _stage == Stage.CUSTOMISING;

		/// <summary>
		/// Read-only in LOCK. In EDIT it is read-only whenever the stage is not CUSTOMISING, except
		/// during a final evaluation. VIEW gives false here.
		/// </summary>
		public bool isTimelineReadonly => _access == Access.LOCK || (_access == Access.EDIT && _stage != Stage.CUSTOMISING && !isFinalEvaluation);



		/// <summary>
		/// Enum.Parse throws for a parameter that names no Stage value. A new command object is
		/// created on each read.
		/// </summary>
		public ICommand changeTimelineStage => new RelayCommand(p => stage = (Stage)System.Enum.Parse(typeof(Stage), p.ToString()));

		/// <summary>
		/// Any new property that depends on _access must have its name added to this list, or its
		/// bindings will not refresh.
		/// </summary>
		public Access access { get => _access; set { _access = value; OnPropertyChanged(); OnPropertyChanged(nameof(isEditing)); OnPropertyChanged(nameof(isEditingOrLocked)); OnPropertyChanged(nameof(isNotEditing)); OnPropertyChanged(nameof(isViewing)); OnPropertyChanged(nameof(isEstimatedNumberEnabled)); OnPropertyChanged(nameof(isActualNumberEnabled)); OnPropertyChanged(nameof(isTotalNumberReadonly)); OnPropertyChanged(nameof(isTimelineEnabled)); OnPropertyChanged(nameof(isTimelineReadonly)); OnPropertyChanged(nameof(isSubmitEnabled)); OnPropertyChanged(nameof(isConfirmTotalNumberShown)); OnPropertyChanged(nameof(isChangeTotalNumberShown)); } }

		/// <summary>
		/// Editing stages also re-raise the interval and timeline errors, and entering
		/// EDITING_INTERVAL clears the interval so that it starts empty. Any new stage-dependent
		/// property must be added to this list as well.
		/// </summary>
		private Stage stage { set { _stage = value; OnPropertyChanged(nameof(isTotalNumberReadonly)); OnPropertyChanged(nameof(isConfirmTotalNumberShown)); OnPropertyChanged(nameof(isChangeTotalNumberShown)); OnPropertyChanged(nameof(isIntervalShown)); OnPropertyChanged(nameof(isSetIntervalEnabled)); OnPropertyChanged(nameof(isCustomiseEnabled)); OnPropertyChanged(nameof(isConfirmArrangementEnabled)); OnPropertyChanged(nameof(isEditingInterval)); OnPropertyChanged(nameof(isIntervalConfirmed)); OnPropertyChanged(nameof(isCustomising)); OnPropertyChanged(nameof(isArrangementConfirmed)); OnPropertyChanged(nameof(isTimelineEnabled)); OnPropertyChanged(nameof(isTimelineReadonly)); OnPropertyChanged(nameof(stageError)); if (value == Stage.EDITING_TOTAL_NUMBER || value == Stage.EDITING_INTERVAL || value == Stage.CUSTOMISING) { OnPropertyChanged(nameof(intervalNumberOfSessionsError)); OnPropertyChanged(nameof(timelineError)); } if (value == Stage.EDITING_INTERVAL) { _intervalNumberOfSessions = 0; OnPropertyChanged(nameof(intervalNumberOfSessions)); } } }



		public void UpdateTimeline(bool isTotalNumberOnly)
		{
			// After submission the actual count drives the timeline; before submission the
			// estimate does.
			int actualQuantity = hasActualNumberOfSessions ? _actualNumberOfSessions : _estimatedNumberOfSessions;
			if (isTotalNumberOnly)
			{
				// Reset interval
				_intervalNumberOfSessions = 0;
				OnPropertyChanged(nameof(intervalNumberOfSessions));
			}

			// An interval of 0 means none is set and is passed as int.MaxValue. Only briefs whose
			// isFuture is false are handed to GenerateOverall with the counts, and its result
			// replaces the whole array. Only the page dictionary is notified here; the error
			// properties are not raised.
			int intervalQuantity = _intervalNumberOfSessions == 0 ? int.MaxValue : _intervalNumberOfSessions;
			allCoachingSessionBriefs = CoachingSessionModel.GenerateOverall(actualQuantity, intervalQuantity, allCoachingSessionBriefs.Where(b => !b.isFuture).ToArray());
			OnPropertyChanged(nameof(coachingSessionBriefDictionary));
		}



		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
