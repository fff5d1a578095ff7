/*
 * Saves a small goal's participation and current-plan edits during a regular session, using the
 * goal context cached from DataContext once the control has loaded.
 */
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Record._ViewModel;
using ECOPES.Wpf.AttachedProperties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


namespace ECOPES.View.Parts
{
    public partial class SmallGoalDetail : UserControl
    {
        /// <summary>
        /// Null until Loaded fires; both handlers read it.
        /// </summary>
        private CoachingSessionSmallGoalContext coachingSessionSmallGoalContext;
        public SmallGoalDetail()
        {
            this.InitializeComponent();
            this.Resources = null;
            Loaded += (s, e) =>
            {
                coachingSessionSmallGoalContext = (CoachingSessionSmallGoalContext)DataContext;
            };
        }

        private void Participation_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // When the checkbox changes, push the selection group's index too so its validation
            // reruns; an invalid selection is not saved.
            if (sender == ParticipationCheckBox)
            {
                var bindingExpression = ParticipationGroup.GetBindingExpression(Selector.SelectedIndexProperty);
                bindingExpression.UpdateSource();
                if (bindingExpression.HasValidationError) return;
            }
            // The zero-based selected index becomes a one-based code: index 0 gives code 1, and
            // index 2 gives code 3.
            int participationCode = coachingSessionSmallGoalContext.participationIndex + 1;
            CoachingPlanModel.UpdatePartially(coachingSessionSmallGoalContext, participationCode);
        }

        private void CurrentPlan_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Plan edits skip validation and are saved under the regular session type.
            CoachingSessionModelCollation.SavePartially(coachingSessionSmallGoalContext, SessionType.REGULAR);
        }
    }
}
