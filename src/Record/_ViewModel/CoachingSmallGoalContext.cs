/*
 * View-model for one small coaching goal, raising PropertyChanged when its id, start date,
 * animation flag or last-in-sequence flag is set through their properties. Instances come from two
 * factories: one for a freshly added goal tied to a parent goal context, and one that copies a
 * stored goal record and derives whether it is in progress from the latest session. The start-date
 * edit icon depends on the parent context, so parent must be assigned before that property is
 * read.
 */
namespace ECOPES.Record._ViewModel {

    public class CoachingSmallGoalContext : System.ComponentModel.INotifyPropertyChanged {

        protected CoachingSmallGoalContext(int createdSessionId, bool? isInProgress = null) {
            this.createdSessionId = createdSessionId;
            this.isInProgress = isInProgress;
        }

        /// <summary>
        /// int.MaxValue means not discontinued, because every real session id compares below it in
        /// the in-progress test.
        /// </summary>
        public virtual int discontinuedSessionId { get; set; } = int.MaxValue;

        public System.DateTime? startDate { get; protected set; }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "E405")]
        public virtual System.DateTime? proposedStartDate {
            get => startDate;
            set {
                this.startDate = value;

                OnPropertyChanged();
            }
        }

        public int smallGoalId {
            get => this._smallGoalId;
            set {
                this._smallGoalId = value;

                OnPropertyChanged();
            }
        }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "E404")]
        [System.ComponentModel.DataAnnotations.StringLength(200,
                                                            MinimumLength = 3,
                                                            ErrorMessage = "E404")]
        public string smallGoal { get; set; } = "";

        public virtual ECOPES.Entity.Continuity continuity { get; set; }

        public System.Boolean? isToDisplayInAnimation {
            get => this._isToDisplayInAnimation;
            set {
                this._isToDisplayInAnimation = value;

                OnPropertyChanged();
            }
        }

        public bool isLastInSequence {
            get => this._isLastInSequence;
            set {
                this._isLastInSequence = value;

                OnPropertyChanged();
            }
        }

        public int createdSessionId { get; }

        public virtual int studentId { get; }

        /// <summary>
        /// Without an override this is always 0, so isStartDateEditIconShown reduces to the
        /// parent's hasGoalSettingPassed being false.
        /// </summary>
        public virtual int sessionId { get; }

        public virtual bool? isInProgress { get; }

        public virtual bool isReviewingInRegularCoaching { get; }

        public virtual bool isStartDateEditIconShown => sessionId == 0 && !parent.hasGoalSettingPassed;

        private bool isStartDateEditable => isStartDateEditIconShown && parent.isEditing;

        public BothGoalContext parent { get; set; } = null!;

        public static CoachingSmallGoalContext Create(int smallGoalId, int createdSessionId, BothGoalContext parent) {
            // Backing fields are set directly, so no notification fires; isToDisplayInAnimation
            // goes through its setter, but no handler can be attached yet.
            return new CoachingSmallGoalContext(createdSessionId)
            {
                _smallGoalId = smallGoalId,
                _isLastInSequence = true,
                parent = parent,
                isToDisplayInAnimation = true,
            };
        }

        public static CoachingSmallGoalContext Create(ECOPES.Record.Coaching.CoachingSmallGoalRecord coachingSmallGoalRecord, ECOPES.Record.Coaching.CoachingSessionBrief? latestSessionBrief) {
            bool? thisIsInProgress = null;

            if (latestSessionBrief != null) {
                // Null when there is no latest session; otherwise true only if that session falls
                // on or after the start date and before the discontinuing session. For example,
                // discontinuedSessionId 12 with a latest session id of 12 gives false.
                thisIsInProgress = latestSessionBrief.sessionDate >= coachingSmallGoalRecord.startDate && latestSessionBrief.sessionId < coachingSmallGoalRecord.discontinuedSessionId;
            }

            return new CoachingSmallGoalContext(coachingSmallGoalRecord.createdSessionId, thisIsInProgress)
            {
                _smallGoalId = coachingSmallGoalRecord.smallGoalId,
                smallGoal = coachingSmallGoalRecord.smallGoal,
                startDate = coachingSmallGoalRecord.startDate,
                continuity = coachingSmallGoalRecord.continuity,
                discontinuedSessionId = coachingSmallGoalRecord.discontinuedSessionId,
            };
        }

        public static CoachingSmallGoalContext Blank { get; } = new CoachingSmallGoalContext(0);

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null) {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private int _smallGoalId;

        private bool? _isToDisplayInAnimation;

        private bool _isLastInSequence;
    }
}
