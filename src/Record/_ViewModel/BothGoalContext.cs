/*
 * Holds the goal-table state that the view binds to: the big goal text, the selected executive
 * skills, the small goals, and an access mode from which the edit, lock and view flags are
 * derived. Setting `access` raises change notifications for every flag that reads `_access`. The
 * small-goal collection is never left empty on assignment. Each goal in it is parented back to
 * this object. `AddSmallGoal` and `removeSmallGoalCommand` keep the ids numbered 1..n in list
 * order and cap the list at ten. `reviewingSmallGoalContexts` requires every item in the list to
 * be a `CoachingSessionSmallGoalContext`.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ECOPES.Record.Common;
using ECOPES.Record.Coaching;
using ECOPES.Record.Rubric;
using ECOPES.Model.Extension.ChartHelper;
using System.ComponentModel.DataAnnotations;
using OxyPlot;
using ECOPES.Entity;

namespace ECOPES.Record._ViewModel {
    public class BothGoalContext : INotifyPropertyChanged {
        private Access _access;
        private ObservableCollection<CoachingSmallGoalContext> _smallGoals = new(); // No public modifier to avoid changing reference outside
        /// <summary>
        /// Set once the list holds ten goals and cleared by any removal. It feeds
        /// `isAddingSmallGoalEnabled`.
        /// </summary>
        private bool hasSmallGoalReachMaximum;

        [Required(ErrorMessage = "E402")]
        [StringLength(200, MinimumLength = 3, ErrorMessage = "E402")]
        public string bigGoal { get; set; }
        
        /// <summary>
        /// The getter counts the selected skill records, so the 1–3 range applies to that count.
        /// The setter ignores its value and only raises a notification, which makes validation
        /// re-read the count.
        /// </summary>
        [Range(1, 3, ErrorMessage = "E403")]
        public int executiveSkillsCount {
            get => executiveSkillRecords.Count(e => e.isSelected);
            set => OnPropertyChanged();
        }

        public ObservableCollection<CoachingSmallGoalContext> smallGoals {
            get => _smallGoals;
            set {
                _smallGoals = value;

                // An empty assigned collection gets a placeholder goal with id 1 and
                // createdSessionId 0. The placeholder is added to the assigned collection itself,
                // so the caller's collection gains it too.
                if (_smallGoals.Count == 0) {
                    var emptyGoal = CoachingSmallGoalContext.Create(smallGoalId: 1, createdSessionId: 0, parent: this);
                    emptyGoal.isToDisplayInAnimation = null;
                    smallGoals.Add(emptyGoal);
                }

                // Reparents every goal, including the placeholder just created with this parent,
                // so goals taken from another context point here.
                foreach (var smallGoal in _smallGoals)
                    smallGoal.parent = this;
            }
        }

        /// <summary>
        /// Users [coach] are allowed editing the goal table.
        /// </summary>
        public bool isEditing => _access == Access.EDIT;

        /// <summary>
        /// Users [coach] are allowed partly modifying the goal table.
        /// </summary>
        public bool isLocked => _access == Access.LOCK;

        public bool isViewing => _access == Access.VIEW;

        public bool isEditingOrLocked => _access is (Access.EDIT or Access.LOCK);

        /// <summary>
        /// Users [supervisor, coach] are not editing the goal table. <code>~isEditing</code>
        /// </summary>
        public bool isNotEditing => _access != Access.EDIT;

        /// <summary>
        /// True in EDIT or LOCK mode until goal setting has passed. For example, LOCK with
        /// hasGoalSettingPassed false gives true.
        /// </summary>
        public bool isBigGoalDeemedEnabled => isEditingOrLocked && !hasGoalSettingPassed;

        /// <summary>
        /// For big goal textarea under [supervisor] role during different states
        /// </summary>
        /// <returns>[Goal Setting Page] => user; [Appraise Page] => supervisor</returns>
        public bool isBigGoalReadOnly => _access != Access.EDIT || hasGoalSettingPassed;

        /// <summary>
        /// For big goal textarea under [student] and [coach] role.
        /// </summary>
        /// <returns>[Goal Setting Page] => supervisor; [Appraise Page] => supervisor</returns>
        public bool isBigGoalDeemedDisabled => _access == Access.VIEW || hasGoalSettingPassed;

        public bool isEditingInGoalSetting => _access == Access.EDIT && !hasGoalSettingPassed;

        public bool isAddingSmallGoalEnabled => !hasSmallGoalReachMaximum && _access == Access.EDIT;

        /// <summary>
        /// Dims only a viewer while goals are being set. EDIT and LOCK users never see the dimmed
        /// background.
        /// </summary>
        public bool isBackgroundDimmed => _access == Access.VIEW && isSettingGoal;

        public Access access {
            get => _access;
            set {
                _access = value;

                // `isSettingGoal` and `hasGoalSettingPassed` raise no notifications of their own.
                // Flags derived from them are re-announced only when `access` is assigned, so set
                // those two before `access`.
                OnPropertyChanged();
                OnPropertyChanged(nameof(isEditing));
                OnPropertyChanged(nameof(isLocked));
                OnPropertyChanged(nameof(isViewing));
                OnPropertyChanged(nameof(isEditingOrLocked));
                OnPropertyChanged(nameof(isNotEditing));
                OnPropertyChanged(nameof(isBigGoalDeemedEnabled));
                OnPropertyChanged(nameof(isBigGoalReadOnly));
                OnPropertyChanged(nameof(isBigGoalDeemedDisabled));
                OnPropertyChanged(nameof(isEditingInGoalSetting));
                OnPropertyChanged(nameof(isAddingSmallGoalEnabled));
                OnPropertyChanged(nameof(isBackgroundDimmed));
            }
        }

        public bool isSettingGoal { get; set; }
        
        public bool hasGoalSettingPassed { get; set; }

        /// <summary>
        /// Adds a blank goal, or one built from a record, with id count + 1, and returns false when
        /// the list is already full. For example, with nine goals the new goal gets id 10, the
        /// count reaches ten, the flag is set and the call returns true. The next call returns
        /// false.
        /// </summary>
        public bool AddSmallGoal(CoachingSmallGoalRecord coachingSmallGoalRecord = null) {
            var count = smallGoals.Count;

            // The limit is ten small goals. Reaching it, with this add or a refused one, disables
            // the add button until a removal resets the flag.
            if (count >= 10) {
                hasSmallGoalReachMaximum = true;
                OnPropertyChanged(nameof(isAddingSmallGoalEnabled));
                
                return false;
            }
            
            // The current tail stops being last in the sequence before the new goal is appended.
            if (count > 0)
                smallGoals[count - 1].isLastInSequence = false;

            CoachingSmallGoalContext smallGoalContext = null;
            // Without a record, a plain base context is added, which `reviewingSmallGoalContexts`
            // cannot cast. With a record, the caller's record has its smallGoalId overwritten. Its
            // Create reads `smallGoals[0]` and `bigGoalContext`, so `bigGoalContext` must already
            // be set.
            if (coachingSmallGoalRecord is null) {
                smallGoalContext = CoachingSmallGoalContext.Create(smallGoalId: count + 1, createdSessionId: 0, parent: this);
            }
            else {
                coachingSmallGoalRecord.smallGoalId = count + 1;
                smallGoalContext = CoachingSessionSmallGoalContext.Create(coachingSmallGoalRecord, parent: this);
            }

            smallGoals.Add(smallGoalContext);
            if (smallGoals.Count >= 10) {
                hasSmallGoalReachMaximum = true;
                OnPropertyChanged(nameof(isAddingSmallGoalEnabled));
            }
            return true;
        }

        /// <summary>
        /// Removes a small goal and reassigns small goal id.
        /// </summary>
        private void RemoveSmallGoal(object parameter) {
            // The command parameter is the 1-based small-goal id as a boxed int. For example,
            // removing id 3 from five goals deletes index 2 and renumbers the former goals 4 and 5
            // to 3 and 4.
            var index = (int)parameter - 1;
            smallGoals.RemoveAt(index);

            var count = smallGoals.Count;
            for (int i = index; i < count; i++)
                smallGoals[i].smallGoalId = i + 1;

            // The list can become empty here, because removal does not reinsert a placeholder the
            // way the `smallGoals` setter does.
            if (count > 0)
                smallGoals[count - 1].isLastInSequence = true;

            // Any removal drops the count below ten, so adding is re-enabled for EDIT users.
            hasSmallGoalReachMaximum = false;
            OnPropertyChanged(nameof(isAddingSmallGoalEnabled));
        }

        public ExecutiveSkillRecord[] executiveSkillRecords { get; set; } = Array.Empty<ExecutiveSkillRecord>();

        public PlotController nonePlotController { get; } = ControllerHelper.GetPlotController();
        public CoachingSessionSmallGoalContext bigGoalContext { get; set; }
        /// <summary>
        /// Built anew on each read. `Cast` throws InvalidCastException if any goal is only a
        /// `CoachingSmallGoalContext`.
        /// </summary>
        public CoachingSessionSmallGoalContext[] reviewingSmallGoalContexts => smallGoals.Cast<CoachingSessionSmallGoalContext>()
            .Where(s => s.isReviewingInRegularCoaching).ToArray();

        /// <summary>
        /// Each read returns a new RelayCommand that calls `RemoveSmallGoal`.
        /// </summary>
        public ICommand removeSmallGoalCommand => new RelayCommand(RemoveSmallGoal);

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
