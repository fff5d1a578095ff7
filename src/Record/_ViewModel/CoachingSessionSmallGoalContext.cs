/*
 * Represents one goal within one coaching session: either a small goal or the big goal, which has
 * smallGoalId 0. It combines the stored goal with the session's date, type, participation,
 * attainment, plans and continuity. Instances come from three places: the record-plus-brief
 * constructor, Create for a goal newly added through `BothGoalContext` (which borrows the big
 * goal's student and session), and GenerateChartData for chart-only use.
 * `previousRegularCoachingDate` may be set only once, and that assignment fixes
 * `isStartDateUnsettled` and `isShownInChart`. Attainments per session feed both
 * `previousAttainmentIndex` and `plotModel`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ECOPES.Entity;
using ECOPES.Model.Extension.ChartHelper;
using ECOPES.Model.Utility;
using ECOPES.Record.Coaching;
using OxyPlot;

namespace ECOPES.Record._ViewModel {
    public class CoachingSessionSmallGoalContext : CoachingSmallGoalContext {
        private DateTime? _proposedStartDate;
        /// <summary>
        /// int.MaxValue marks a participation not yet given, which `participationDisplay` shows as
        /// "?". The value 0 corresponds to index -1 and is shown as "N/A".
        /// </summary>
        private int _participation = int.MaxValue;
        /// <summary>
        /// int.MaxValue marks an attainment not yet entered. It lies outside the Range of -1 to 10,
        /// so validation reports it until a value is set.
        /// </summary>
        private int _attainment = int.MaxValue;
        private Continuity _continuity;
        private DateTime? _sessionDate;
        private DateTime? _previousRegularCoachingDate;

        public override DateTime? proposedStartDate {
            // Falls back to the committed `startDate` when no date has been proposed.
            get => _proposedStartDate ?? startDate;
            set {
                _proposedStartDate = value;

                OnPropertyChanged();
                OnPropertyChanged(nameof(isInProgress));
            }
        }

        /// <summary>
        /// The stored value is the index plus one. For example, index 2 stores 3, and index -1
        /// stores 0. The unset sentinel reads as int.MaxValue - 1, which fails the range.
        /// </summary>
        [Range(-1, 4, ErrorMessage = "E426")]
        public int participationIndex {
            get => _participation - 1;
            set {
                _participation = value + 1;
                OnPropertyChanged();
                OnPropertyChanged(nameof(participationDisplay));
            }
        }

        [Range(-1, 10, ErrorMessage = "E444")]
        public int attainment {
            get => _attainment;
            set {
                _attainment = value;

                OnPropertyChanged();

                // chartAttainments is keyed by sessionId, so editing the attainment overwrites
                // this session's chart point, and the chart rebinds to a plot of the new points.
                if (chartAttainments != null) {
                    // The SortedList indexer adds a point when this session has none yet.
                    chartAttainments[sessionId] = value;
                    OnPropertyChanged(nameof(plotModel));
                }
            }
        }

        /// <summary>
        /// Also known as `PLAN` field in the database table
        /// </summary>
        [MaxLength(3000, ErrorMessage = "E445")]
        public string progress { get; set; }

        /// <summary>
        /// Keyed by session id and kept in ascending key order, so Values run in session order.
        /// </summary>
        public SortedList<int, int> chartAttainments { get; set; } = new SortedList<int, int>();
        public string previousPlan { get; private set; } = "";

        /// <summary>
        /// Also known as `NEXT_PLAN` field in the database table
        /// </summary>
        [MaxLength(3000, ErrorMessage = "E428")]
        public string currentPlan { get; set; } = "";

        [Range(1, 3, ErrorMessage = "E446")]
        public override Continuity continuity {
            get => _continuity;
            set {
                _continuity = value;
                // CONTINUING pushes `discontinuedSessionId` to int.MaxValue, meaning never
                // discontinued. Any other value marks this session as the discontinuing one.
                // Properties that read `discontinuedSessionId` get no notification from this
                // setter.
                discontinuedSessionId = value == Continuity.CONTINUING ? int.MaxValue : sessionId;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the attainment of the second-to-last session in key order, or -1 with fewer than
        /// two points. For example, {1:3, 2:5, 3:7} gives 5.
        /// </summary>
        public int previousAttainmentIndex => chartAttainments == null || chartAttainments.Count < 2 ? -1 :
            chartAttainments.Values[chartAttainments.Count - 2];

        public DateTime? sessionDate {
            get => _sessionDate;
            set {
                _sessionDate = value;

                OnPropertyChanged(nameof(isInProgress));
                OnPropertyChanged(nameof(startDateError));
                OnPropertyChanged(nameof(minStartDate));
            }
        }

        public DateTime minStartDate {
            get {
                // The lower bound is the day after the previous regular coaching, or
                // Session.MIN_DATE when there was none. The session date wins only if it is later.
                // For example, a previous coaching on the 10th and a session on the 12th give the
                // 12th. A null session date gives the 11th.
                var minBound = _previousRegularCoachingDate?.AddDays(1) ?? Session.MIN_DATE;
                return _sessionDate > minBound ? _sessionDate.Value : minBound;
            }
        }

        [CustomValidation(typeof(FlagValidator), "ValidateBit0", ErrorMessage = "E469")]
        [CustomValidation(typeof(FlagValidator), "ValidateBit1", ErrorMessage = "E405")]
        [CustomValidation(typeof(FlagValidator), "ValidateBit2", ErrorMessage = "E442")]
        [CustomValidation(typeof(FlagValidator), "ValidateBit3", ErrorMessage = "E443")]
        public int startDateError {
            get {
                var errorFlags = 0;

                // The codes 1 and 2 return alone. Otherwise the result is the bitwise OR of 4 and
                // 8, one bit per CustomValidation. A proposed date before the session and on or
                // before the previous coaching gives 12. A null previous date sets no 8, since the
                // lifted comparison is false. The setter ignores its value and only re-raises the
                // notification.
                if (sessionDate is null) return 1;

                if (_proposedStartDate is null) return 2;

                if (_proposedStartDate < _sessionDate)
                    errorFlags |= 4;

                if (_proposedStartDate <= _previousRegularCoachingDate)
                    errorFlags |= 8;

                return errorFlags;
            }
            set => OnPropertyChanged();
        }

        /// <summary>
        /// Small goals are shown as either "Continuing" or "Terminated", while big goal is shown as "Nil". However, the latter case is
        /// not always false only when the "change" hasn't occurs.
        /// </summary>
        public override bool? isInProgress => sessionId <= discontinuedSessionId &&
            sessionDate >= proposedStartDate;

        /// <summary>
        /// Shows "N/A" when the goal is not under review or participation is 0. It shows "?" for
        /// the unset sentinel and the number otherwise.
        /// </summary>
        public string participationDisplay =>
            isReviewingInRegularCoaching && _participation != 0 ?
            _participation switch {
                int.MaxValue => "?",
                _ => _participation.ToString()
            } : "N/A";

        public bool isBigGoal => smallGoalId == 0;
        public override bool isStartDateEditIconShown => sessionId == 1;
        public bool wasPreviouslyCreated => createdSessionId < sessionId;

        /// <summary>
        /// Gives NIL for the big goal, TERMINATED when this session comes after the discontinuing
        /// one, and otherwise CONTINUING.
        /// </summary>
        public Continuity previousContinuity => smallGoalId != 0 ? sessionId > discontinuedSessionId ?
            Continuity.TERMINATED : Continuity.CONTINUING : Continuity.NIL;

        /// <summary>
        /// False while no previous regular coaching date is set, because the lifted comparison with
        /// null is false.
        /// </summary>
        public override bool isReviewingInRegularCoaching => (sessionId <= discontinuedSessionId) && (_previousRegularCoachingDate >= startDate);
        public bool wasContinuing => sessionId <= discontinuedSessionId;

        /// <summary>
        /// To determine whether the `Attainment` field should be allowed empty or not
        /// </summary>
        public bool isAttainmentAllowEmpty => smallGoalId > 0 || sessionType != SessionType.FINAL;

        /// <summary>
        /// To determine whether the `Continuity` field could change from [Continuing] to [Terminated]
        /// </summary>
        public bool isContinuityDeterminable => smallGoalId > 0 && sessionType == SessionType.INTERIM;

        public bool isShownInChart { get; private set; }

        /// <summary>
        /// Recomputed on every read from the attainment values in session order. The `attainment`
        /// setter raises this property's notification so the chart is rebuilt.
        /// </summary>
        public PlotModel plotModel => chartAttainments.Select(p => (double)p.Value).ToArray()
            .AsScatterSeries().Scatter(min: 0, max: 10, step: 2);

        public override int sessionId { get; }
        public SessionType sessionType { get; }

        /// <summary>
        /// Assigns the get-only `studentId`, `sessionId` and `sessionType` overrides. The
        /// sessionType defaults to INTERIM.
        /// </summary>
        private CoachingSessionSmallGoalContext(
            int studentId,
            int sessionId,
            int createdSessionId,
            SessionType sessionType = SessionType.INTERIM
        ) : base(createdSessionId) =>
            (this.studentId, this.sessionId, this.sessionType) = (studentId, sessionId, sessionType);

        /// <summary>
        /// Session fields come from the brief and goal fields from the record. A missing proposed
        /// date falls back to the start date. Attainment becomes -1 when the session is past the
        /// discontinuing one. For example, discontinued at 3 with session 4 gives -1. Otherwise it
        /// stays at the unset sentinel.
        /// </summary>
        public CoachingSessionSmallGoalContext(CoachingSmallGoalRecord goal, CoachingSessionBrief brief) : base(goal.createdSessionId) {
            studentId = goal.studentId;
            sessionId = brief.sessionId;
            sessionType = brief.sessionType;
            smallGoalId = goal.smallGoalId;
            smallGoal = goal.smallGoal;
            startDate = goal.startDate;
            _proposedStartDate = goal.proposedStartDate ?? goal.startDate;
            discontinuedSessionId = goal.discontinuedSessionId;
            _continuity = goal.continuity;
            _sessionDate = brief.sessionDate;
            _attainment = sessionId > discontinuedSessionId ? -1 : _attainment;
        }

        /// <summary>
        /// Requires `parent.bigGoalContext` to be set and `parent.smallGoals` to be non-empty. The
        /// session date is taken from the first goal only when that goal is a session context, and
        /// is null otherwise. The previous coaching date is copied into the field directly,
        /// bypassing the once-only setter. The proposed start is today.
        /// </summary>
        public static CoachingSessionSmallGoalContext Create(CoachingSmallGoalRecord coachingSmallGoalRecord, BothGoalContext parent) {
            var firstSmallGoal = parent.smallGoals[0] as CoachingSessionSmallGoalContext;
            var bigGoalContext = parent.bigGoalContext;

            return new CoachingSessionSmallGoalContext(bigGoalContext.studentId, bigGoalContext.sessionId,
                    coachingSmallGoalRecord.createdSessionId) {
                    smallGoalId = coachingSmallGoalRecord.smallGoalId,
                    startDate = coachingSmallGoalRecord.startDate,
                    _proposedStartDate = DateTime.Today,
                    _sessionDate = firstSmallGoal?.sessionDate,
                    _previousRegularCoachingDate = bigGoalContext._previousRegularCoachingDate,
                    parent = parent,
                    isStartDateUnsettled = true,
                    isShownInChart = false,
                    isToDisplayInAnimation = true
            };
        }

        /// <summary>
        /// A chart-only instance with zero student, session and created-session ids. It is flagged
        /// for the chart regardless of dates.
        /// </summary>
        public static CoachingSessionSmallGoalContext GenerateChartData(int smallGoalId, SortedList<int, int> chartAttainments) =>
            new(0, 0, 0) {
                isShownInChart = true,
                smallGoalId = smallGoalId,
                chartAttainments = chartAttainments
            };

        /// <summary>
        /// One shared instance with default ids. Mutating it affects every user of Empty.
        /// </summary>
        public static CoachingSessionSmallGoalContext Empty { get; } = new(default, default, default);

        public bool isStartDateUnsettled { get; private set; }

        public override int studentId { get; }

        /// <summary>
        /// Write-only. It seeds `currentPlan` with the previous plan so editing starts from it.
        /// Participation is copied as the raw stored value, so the index becomes participation
        /// minus one. No notifications are raised.
        /// </summary>
        public CoachingPlanRecord previousCoachingPlanRecord {
            set {
                previousPlanSessionId = value.sessionId;
                previousPlan = value.plan ?? "";
                _participation = value.participation;
                currentPlan = value.plan ?? "";
            }
        }

        public int previousPlanSessionId { get; private set; }

        public DateTime? previousRegularCoachingDate {
            set {
                // Assigning null leaves the guard open, so a later non-null assignment is still
                // accepted.
                if (_previousRegularCoachingDate is not null) {
                    throw new InvalidOperationException("`_previousRegularCoachingDate` must be set only once!");
                }

                _previousRegularCoachingDate = value;
                // A goal created in this session is always unsettled. Otherwise it is unsettled
                // only for a small goal in an interim session whose start is still after the
                // previous coaching date and that is not discontinued by this session.
                isStartDateUnsettled = createdSessionId == sessionId ||
                    !isBigGoal && sessionType == SessionType.INTERIM && startDate > value && sessionId < discontinuedSessionId;

                // A null value makes this false, because a lifted comparison with null is false.
                isShownInChart = startDate <= value;
            }
        }
    }
}
