/*
 * Walks a coaching timeline through three confirmation steps: the total session count, the
 * interval, and then the arranged timeline itself. Each confirm button first validates by pushing
 * chosen bindings to the source, and only on success updates the timeline and advances the stage
 * through changeTimelineStage. The context is cached from DataContext on Loaded and shared by
 * every handler. The last step marks the timeline confirmed and upserts the session when
 * IsAutomaticallySaved is set.
 */
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Record._ViewModel;
using ECOPES.Wpf.AttachedProperties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace ECOPES.View.Parts
{
    public partial class TimelineArrangement : UserControl
    {
        private CoachingTimelineContext coachingTimelineContext;
        /// <summary>
        /// Defaults to false, so the final confirmation saves nothing unless the host sets this.
        /// </summary>
        public bool IsAutomaticallySaved { get; set; }
        public TimelineArrangement()
        {
            this.InitializeComponent();
            this.Resources = null;
            Loaded += (s, e) => 
            {
                coachingTimelineContext = (CoachingTimelineContext)DataContext;
            };
        }
        private void ConfirmTotalNumber_Click(object sender, RoutedEventArgs e) 
        {
            if (!ValidateParameters(false)) return;
            coachingTimelineContext.UpdateTimeline(true);
            coachingTimelineContext.changeTimelineStage.Execute("CONFIRMED_TOTAL_NUMBER");
            
        }
        private void ConfirmInterval_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateParameters(true)) return;
            coachingTimelineContext.UpdateTimeline(false);
            // The timeline error is cleared after rebuilding, before the stage moves on.
            coachingTimelineContext.timelineError = 0;
            coachingTimelineContext.changeTimelineStage.Execute("CONFIRMED_INTERVAL");
        }
        private void ConfirmArrangement_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateTimeline()) return;
            coachingTimelineContext.changeTimelineStage.Execute("CONFIRMED");
            // The flag is set even when automatic saving is off and the method returns just below.
            coachingTimelineContext.wasTimelineConfirmed = true;
            if (!IsAutomaticallySaved) return;
            CoachingSessionModel.AutoUpsert(coachingTimelineContext.studentId, coachingTimelineContext);
        }

        private bool ValidateParameters(bool isWholly) 
        {
            // A capacity of two covers the most bindings this collects: one session-count binding,
            // plus the interval binding when isWholly is true.
            List<BindingExpression> bindingExpressions = new(2);
            // Without a submission time, the estimated count's text is validated; with one, the
            // actual count's error flag is validated instead.
            if (!coachingTimelineContext.submissionTime.HasValue)
            {
                bindingExpressions.Add(EstimatedNumberOfSessions.GetBindingExpression(TextBox.TextProperty));
            }
            else 
            {
                bindingExpressions.Add(ActualNumberOfSessions.GetBindingExpression(Placeholder.ErrorFlagProperty));
            }
            if(isWholly) bindingExpressions.Add(IntervalNumberOfSessions.GetBindingExpression(Placeholder.ErrorFlagProperty));
            bool canProceed = true;
            // Every binding is pushed with no early exit, so each field shows its own error; a
            // single failure makes the result false.
            for (int i = 0; i < bindingExpressions.Count; i++)
            {
                BindingExpression bindingExpression = bindingExpressions[i];
                bindingExpression.UpdateSource();
                canProceed &= !bindingExpression.HasValidationError;
            }
            return canProceed;
        }

        private bool ValidateTimeline() 
        {
            // Interim sessions are included in the timeline check only on this path; the toggle
            // handler leaves this flag as it is.
            coachingTimelineContext.willTimelineErrorIncludeInterim = true;
            coachingTimelineContext.timelineError = 0;
            var bindingExpression = TimelinePanels.GetBindingExpression(Placeholder.ErrorFlagProperty);
            bindingExpression.UpdateSource();
            return !bindingExpression.HasValidationError;
        }

        private void ActualNumberOfSessions_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Each SourceUpdated handler clears its stored error and then repushes the error flag,
            // so validation reruns on every edit without blocking it.
            coachingTimelineContext.actualNumberOfSessionsError = 0;
            ActualNumberOfSessions.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
        }

        private void IntervalNumberOfSessions_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            coachingTimelineContext.intervalNumberOfSessionsError = 0;
            IntervalNumberOfSessions.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
        }

        private void ToggleButton_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            coachingTimelineContext.timelineError = 0;
            TimelinePanels.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
        }
    }
}
