/*
 * Handles edits to one small goal during an interim session, saving each changed field as soon as
 * its binding pushes a new value. Once loaded, it caches the goal context from DataContext and the
 * parent window context from the attached command parameter, and every handler relies on those two
 * fields. Field edits go through CoachingSmallGoalModel or CoachingSessionModelCollation, some
 * only after a validation pass succeeds. Amend and terminate choices are intercepted and routed
 * through a confirmation popup whose callbacks change the goal's continuity and save it.
 */
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Wpf.AttachedProperties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace ECOPES.View.Parts
{
    public partial class GoalEvaluation : UserControl
    {
        private CoachingSessionSmallGoalContext coachingSessionSmallGoalContext;
        private WindowBaseContext parentContext;

        public GoalEvaluation()
        {
            this.InitializeComponent();
            this.Resources = null;
            // Both fields stay null until Loaded fires, so a handler running earlier would throw
            // on them.
            Loaded += (s, e) => 
            {
                coachingSessionSmallGoalContext = (CoachingSessionSmallGoalContext)DataContext;
                parentContext = (WindowBaseContext)Common.GetCommandParameter(this);
            };
        }
        private void SmallGoal_SourceUpdated(object sender, DataTransferEventArgs e) 
        {
            CoachingSmallGoalModel.UpdateText(coachingSessionSmallGoalContext);
        }
        private void StartDate_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Clearing the stored error before pushing the ErrorFlag binding lets its validation
            // run afresh; the start date is saved only when that pass reports no error.
            coachingSessionSmallGoalContext.startDateError = 0;
            var bindingExpression = StartDate.GetBindingExpression(Placeholder.ErrorFlagProperty);
            bindingExpression.UpdateSource();
            if (bindingExpression.HasValidationError) return;
            CoachingSmallGoalModel.UpdatePartially(coachingSessionSmallGoalContext);
        }
        private void Attainment_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // When the checkbox changes, revalidate the attainment selection; an invalid selection
            // is not saved.
            if (sender == AttainmentCheckBox) 
            {
                var bindingExpression = Attainment.GetBindingExpression(Selector.SelectedIndexProperty);
                bindingExpression.UpdateSource();
                if (bindingExpression.HasValidationError) return;
            }
            CoachingSessionModelCollation.SavePartially(coachingSessionSmallGoalContext, SessionType.INTERIM);
        }
        private void Progress_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            CoachingSessionModelCollation.SavePartially(coachingSessionSmallGoalContext, SessionType.INTERIM);
        }
        private void ContinueRadio_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            CoachingSmallGoalModel.UpdatePartially(coachingSessionSmallGoalContext);
        }
        private void Radio_PreviewMouseDown(object sender, MouseButtonEventArgs e) 
        {
            // Marking the press handled keeps the radio from checking itself, so the choice takes
            // effect only through the confirmation callbacks below.
            e.Handled = true;
            // The button's command parameter is passed along as the key of the confirmation text.
            string confirmTextKey = ((RadioButton)sender).CommandParameter.ToString();
            if (sender == AmendRadio) 
            {
                parentContext.SetPopMessage(("W471", null), ConfirmAmend, true, confirmTextKey);
            }
            else 
            {
                parentContext.SetPopMessage(("W472", null), ConfirmTerminate, true, confirmTextKey);
            }
        }
        private void ConfirmAmend(object _) 
        {
            CoachingSmallGoalRecord nextSmallGoal = new() 
            {
                studentId = coachingSessionSmallGoalContext.studentId,
                startDate = DateTime.Today,
                createdSessionId = coachingSessionSmallGoalContext.sessionId
            };
            // If the parent rejects the new goal, the status is set and this goal is left
            // untouched.
            if (!coachingSessionSmallGoalContext.parent.AddSmallGoal(nextSmallGoal)) 
            {
                parentContext.status = ("E406", null);
                return;
            }
            // Order matters: mark this goal amended and save it, then store the successor; if the
            // store fails, the successor is taken back out of the list and this goal saved with its
            // former continuity.
            var formerContinuity = coachingSessionSmallGoalContext.continuity;
            coachingSessionSmallGoalContext.continuity = Continuity.AMENDED;
            CoachingSmallGoalModel.UpdatePartially(coachingSessionSmallGoalContext);
            var result = CoachingSmallGoalModel.CreateInstantly(nextSmallGoal);
            if (!result.IsSuccess()) 
            {
                parentContext.status = result;
                coachingSessionSmallGoalContext.parent.removeSmallGoalCommand.Execute(nextSmallGoal.smallGoalId);
                coachingSessionSmallGoalContext.continuity = formerContinuity;
                CoachingSmallGoalModel.UpdatePartially(coachingSessionSmallGoalContext);
                return;
            }
            parentContext.SetPop(null, false, 1.1, 1.1);
        }
        private void ConfirmTerminate(object _) 
        {
            // Terminating has no rollback: continuity is set and saved, then SetPop is called with
            // the same arguments as after a successful amend.
            coachingSessionSmallGoalContext.continuity = Continuity.TERMINATED;
            CoachingSmallGoalModel.UpdatePartially(coachingSessionSmallGoalContext);
            parentContext.SetPop(null, false, 1.1, 1.1);
        }
        private void RemoveSmallGoal_Click(object sender, RoutedEventArgs e) 
        {
            // Removal applies only to goals not previously created; for a previously created goal
            // the handler throws instead of deleting.
            if (coachingSessionSmallGoalContext.wasPreviouslyCreated) 
            {
                throw new InvalidOperationException("Only manually added small goal can be removed!");
            }
            // The stored goal is deleted first; if that fails, it stays in the parent's list, so
            // the view and the store remain matched.
            if (!CoachingSmallGoalModel.DeleteOne(coachingSessionSmallGoalContext).IsSuccess()) return;
            coachingSessionSmallGoalContext.parent.removeSmallGoalCommand.Execute(coachingSessionSmallGoalContext.smallGoalId);
        }
    }
}
