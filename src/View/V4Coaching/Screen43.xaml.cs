/*
 * Drives the interim coaching session screen: it loads one session's context for a student, binds
 * it as the data context, and writes single fields back as soon as their bindings push a new
 * value. Session date, token counts, remark and reward plan are saved piece by piece through the
 * model classes. A new small goal is added to the shared goal context first, then persisted, and
 * removed again if persisting fails. Submit runs Validate over the bound inputs and the small-goal
 * rule before confirming and calling the collation's Submit; the collation object is passed on
 * when switching to another session.
 */
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Abstract;
using ECOPES.Record.Coaching;
using ECOPES.View.CommonControl;
using ECOPES.View.Parts;
using ECOPES.View.V2StudentProfile;
using ECOPES.Wpf.AttachedProperties;
using ECOPES.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using static ECOPES.Model.Extension.StatusExtension;
using static ECOPES.Model.Extension.StringExtension;

namespace ECOPES.View.V4Coaching
{
    public partial class Screen43 : WindowBase
    {
        /// <summary>
        /// Fixed at construction and used as the key for every partial save and for the way back to
        /// Screen22.
        /// </summary>
        private readonly int studentId;

        private readonly int sessionId;

        /// <summary>
        /// Shared with any screen reached through NavigateTo, so switching sessions reuses the same
        /// collation for the student.
        /// </summary>
        private readonly CoachingSessionModelCollation coachingSessionModelCollation;

        /// <summary>
        /// Bound as DataContext; the XAML bindings and every save handler read and write this one
        /// object.
        /// </summary>
        private readonly CoachingSessionContext coachingSessionContext;

        /// <summary>
        /// At most one of each child window is open; the click handlers close the previous one
        /// before opening another.
        /// </summary>
        private Screen46 effectiveQuestionWindow;
        private Screen48 toolboxWindow;

        /// <summary>
        /// Base path without extension; Export_Click appends " (Chi).docx" or " (Eng).docx" to pick
        /// the template.
        /// </summary>
        private const string REPORT_PATH = @"\.\Asset\template\Interim Evaluation";

        public Screen43(int studentId, int sessionId) : base(43)
        {
            this.studentId= studentId;
            this.sessionId = sessionId;
            this.coachingSessionModelCollation = new CoachingSessionModelCollation(studentId);
            // Retrieve reports failure through status rather than by throwing, so the branches
            // below decide whether the screen is usable.
            this.coachingSessionContext = this.coachingSessionModelCollation.Retrieve(sessionId, out var status);
            if (!status.IsSuccess())
            {
                this.windowBaseContext.SetPopMessage(status, NavigateBack);
            }
            else if(this.coachingSessionContext.sessionType !=  SessionType.INTERIM)
            {
                // A session that is not interim is rejected with E440 and the user is sent back to
                // the student's screen once the message is closed.
                this.windowBaseContext.SetPopMessage(("E440", null), NavigateBack);
            }
            else
            {
                // The three evaluation parts are cleared on entry, so they start empty each time
                // this screen opens for the session.
                this.coachingSessionContext.evaluation = null;
                this.coachingSessionContext.anticipation = null;
                this.coachingSessionContext.futurePlan = null;
            }
            this.DataContext = this.coachingSessionContext;
            InitializeComponent();
            // Pushing the error flag once runs the session date validation up front, so an invalid
            // or missing date is flagged before the user edits anything.
            this.SessionDate.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
        }

        /// <summary>
        /// Used when switching sessions: the context is already loaded and known to be interim, so
        /// no retrieval, type check or initial date validation is done here.
        /// </summary>
        public Screen43(CoachingSessionContext coachingSessionContext, CoachingSessionModelCollation coachingSessionModelCollation) : base(43)
        {
            this.studentId = coachingSessionContext.studentBrief.id;
            this.sessionId = coachingSessionContext.sessionId;
            this.coachingSessionModelCollation = coachingSessionModelCollation;
            this.coachingSessionContext = coachingSessionContext;
            this.coachingSessionContext.evaluation = null;
            this.coachingSessionContext.anticipation = null;
            this.coachingSessionContext.futurePlan = null;
            this.DataContext = this.coachingSessionContext;
            InitializeComponent();
        }

        #region Top Section
        private void SessionId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selections that are not session briefs and reselection of the session
            // already shown, which also stops a loop when the new screen sets its own selection.
            if ((sender as ComboBox).SelectedItem is not CoachingSessionBrief sessionBrief || sessionBrief.sessionId == this.coachingSessionContext.sessionId)
            {
                return;
            }
            var coachingSessionContext = this.coachingSessionModelCollation.Retrieve(sessionBrief.sessionId, out var status);
            if (!status.IsSuccess())
            {
                this.windowBaseContext.SetPopMessage(status, NavigateBack);
                return;
            }
            // NavigateTo opens Screen42, Screen43 or Screen44 by the session's type, so choosing a
            // regular or final session leaves this screen.
            NavigateTo(coachingSessionContext);
        }
        private void SessionDate_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // The error flag is refreshed first so the save below only happens when the new date
            // passes validation.
            var bindExpr = this.SessionDate.GetBindingExpression(Placeholder.ErrorFlagProperty);
            bindExpr.UpdateSource();
            if (bindExpr.HasValidationError)
            {
                return;
            }
            CoachingSessionModel.UpdatePartially(this.studentId, this.sessionId, nameof(CoachingSessionContext.sessionDate), this.coachingSessionContext.sessionDate);
        }

        #endregion

        #region BigGoal

        private void AddSmallGoal_Click(object sender, RoutedEventArgs e)
        {
            // The new goal starts today and records this session as the one that created it.
            CoachingSmallGoalRecord newSmallGoal = new()
            {
                studentId = this.studentId,
                startDate = DateTime.Today,
                createdSessionId = this.coachingSessionContext.sessionId,
            };
            // A false result from AddSmallGoal means the goal context refused the addition; E406
            // is shown and nothing is persisted.
            if (!this.coachingSessionContext.bothGoalContext.AddSmallGoal(newSmallGoal))
            {
                this.windowBaseContext.status = ("E406", null);
                return;
            }
            var status = CoachingSmallGoalModel.CreateInstantly(newSmallGoal);
            if (!status.IsSuccess())
            {
                this.windowBaseContext.status = status;
                // Rolls back the in-memory addition so the list matches storage after a failed
                // create.
                this.coachingSessionContext.bothGoalContext.removeSmallGoalCommand.Execute(newSmallGoal.smallGoalId);
            }
        }
        #endregion

        private void Remark_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Saves through the collation with the whole context, unlike the session date and
            // tokens, which are saved one field at a time.
            CoachingSessionModelCollation.UpdatePartially(this.coachingSessionContext);
        }
        #region RewardPlan
        private void RewardPlan_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            CoachingRewardPlanModel.SavePartially(this.coachingSessionContext);
           
        }
        #endregion

        #region Token
        private void Token_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            var textBox = sender as TextBox;
            // The camel-cased TextBox name is the session field name passed to UpdatePartially, so
            // the control names must match those fields.
            var propertyName = textBox.Name.ToCamelCase();
            var value = int.Parse(textBox.Text);
            UpdateTokens(propertyName, value);
        }

        private void Token_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking Enter as handled stops the TextBox from processing it; focus moves to
                // the next control instead.
                e.Handled = true;
                (sender as TextBox).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void UpdateTokens(string propertyName, int value)
        {
            // The balance depends on the other token fields, so its error flag is refreshed on
            // each token change; the save below runs whether or not it shows an error.
            var bindExpr = this.TokenBalance.GetBindingExpression(Placeholder.ErrorFlagProperty);
            bindExpr.UpdateSource();
            CoachingSessionModel.UpdatePartially(this.studentId, this.sessionId, propertyName, value);
        }
        #endregion

        #region Footer
        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Validate())
            {
                return;
            }
            // W433 asks for confirmation; the submit runs only in its callback, and M434 replaces
            // a success status before the user is sent back.
            this.windowBaseContext.SetPopMessage("W433", _ =>
            {
                var status = this.coachingSessionModelCollation.Submit(this.coachingSessionContext);
                this.windowBaseContext.SetPopMessage(status.SuccessAs("M434"), NavigateBack);
            });
        }

        private bool Validate()
        {
            // The order of this list is the order in which the first failing control is chosen;
            // the fixed fields come first and the small goals are appended last.
            var allBindExpression = new List<BindingExpression>(40)
            {
                this.SessionDate.GetBindingExpression(Placeholder.ErrorFlagProperty),
                this.BigGoalEvaluationControl.Progress.GetBindingExpression(TextBox.TextProperty),
                this.BigGoalEvaluationControl.Attainment.GetBindingExpression(Selector.SelectedIndexProperty),
                this.TimelineArrangementControl.ActualNumberOfSessions.GetBindingExpression(Placeholder.ErrorFlagProperty),
                this.TimelineArrangementControl.ConfirmArrangement.GetBindingExpression(Placeholder.ErrorFlagProperty),
                this.TimelineArrangementControl.TimelinePanels.GetBindingExpression(Placeholder.ErrorFlagProperty),
                this.Remark.GetBindingExpression(TextBox.TextProperty),
                
                this.TokenEarned.GetBindingExpression(TextBox.TextProperty),
                this.TokenRedeemed.GetBindingExpression(TextBox.TextProperty),
                this.TokenBalance.GetBindingExpression(Placeholder.ErrorFlagProperty),

                this.RewardPlan.GetBindingExpression(TextBox.TextProperty),
            };
            // Each small goal's expressions come from its generated item container; the control is
            // looked up by name inside the item template.
            var itemCount = this.coachingSessionContext.bothGoalContext.smallGoals.Count;
            var template = this.SmallGoalEvaluationCollection.ItemTemplate;
            for (int i = 0; i < itemCount; i++)
            {
                var presenter = (ContentPresenter)this.SmallGoalEvaluationCollection.ItemContainerGenerator.ContainerFromIndex(i);
                var smallGoalEvaluationControl = (GoalEvaluation)template.FindName("SmallGoalEvaluationControl", presenter);
                // With the lower border visible the goal is being evaluated, so progress,
                // attainment and the continue choice are checked; otherwise the goal text and
                // start date are.
                if (smallGoalEvaluationControl.LowerBorder.Visibility == Visibility.Visible)
                {
                    allBindExpression.Add(smallGoalEvaluationControl.Progress.GetBindingExpression(TextBox.TextProperty));
                    allBindExpression.Add(smallGoalEvaluationControl.Attainment.GetBindingExpression(Selector.SelectedIndexProperty));
                    allBindExpression.Add(smallGoalEvaluationControl.ContinueRadioPanel.GetBindingExpression(Common.BooleanProperty));
                }
                else
                {
                    allBindExpression.Add(smallGoalEvaluationControl.SmallGoal.GetBindingExpression(TextBox.TextProperty));
                    allBindExpression.Add(smallGoalEvaluationControl.StartDate.GetBindingExpression(Placeholder.ErrorFlagProperty));
                }
            }

            var allSuccess = true;
            FrameworkElement firstFailControl = null;
            for (int i = 0; i < allBindExpression.Count; i++)
            {
                var bindExpr = allBindExpression[i];
                // UpdateSource reruns validation, so every control shows its error state, not just
                // the first one that fails.
                bindExpr.UpdateSource();
                allSuccess &= !bindExpr.HasValidationError;
                if(firstFailControl == null && bindExpr.HasValidationError)
                {
                    firstFailControl = bindExpr.Target as FrameworkElement;
                }
            }
            // Scrolls to the earliest failing control in list order so the user sees where to
            // start.
            firstFailControl?.BringIntoView();
            // Only the first small goal's minStartDate is read; an empty smallGoals list has none
            // and fails the goal check below with E447.
            var nextSessionDate = (this.coachingSessionContext.bothGoalContext.smallGoals.FirstOrDefault() as CoachingSessionSmallGoalContext)?.minStartDate ?? DateTime.MaxValue;
            // Without a session date the limit is lifted to DateTime.MaxValue, so any proposed
            // start date passes this part of the check.
            nextSessionDate = this.coachingSessionContext.sessionDate.HasValue ? nextSessionDate : DateTime.MaxValue;
            // At least one goal must still be active after this session and start by the limit;
            // for example, with sessionId 5, a goal whose discontinuedSessionId is 5 does not
            // count, while one with 7 does.
            if (!this.coachingSessionContext.bothGoalContext.smallGoals.Any(o => this.sessionId < o.discontinuedSessionId && o.proposedStartDate <= nextSessionDate))
            {
                allSuccess = false;
                windowBaseContext.status = ("E447", null);
            }
            return allSuccess;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            var exportConfig = new ExportContext
            {
                titleKey = "S43-1-filenameInterim",
                fileNameKey = "S43-1-filenameInterim",
                filterKeys = new[] { "S00-chineseVersion", "S00-englishVersion" },
                defaultFilterIndex = new(() => Session.languageCode == LanguageCode.ZH ? 1 : 2),
                templatePaths = new[] { $"{REPORT_PATH} (Chi).docx", $"{REPORT_PATH} (Eng).docx" },
                cancelCommand = this.windowBaseContext.DISMISS,
                generateData = i => CoachingEvaluationModel.Transform(this.coachingSessionContext, this.FindResource("S40-exportChartTitle").ToString(), i),
                dataType = typeof(EvaluationSessionRecord),
                finalAction = ShowReportStatus
            };
            // The export dialog is shown as a pop-up, and ShowReportStatus receives its result.
            this.windowBaseContext.SetPop(new ExportFile(exportConfig), false, 3, 3);
        }

        private void ShowReportStatus((string, string) status)
        {
            // "F0" becomes E464 and keeps the detail text; any other status goes through
            // SuccessAs, which turns success into M463.
            if(status.Item1 == "F0")
            {
                status = ("E464", status.Item2);
            }
            else 
            {
                status = status.SuccessAs("M463");
            }
            this.windowBaseContext.SetPopMessageOnDispatcher(status, null, true);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            NavigateBack();
        }

        /// <summary>
        /// The ignored optional argument lets this method serve both as a pop-message callback and
        /// as a direct call.
        /// </summary>
        private void NavigateBack(object _ = null)
        {
            this.Navigate(new Screen22(this.studentId));
        }

        private void NavigateTo(CoachingSessionContext coachingSessionContext)
        {
            // Session types other than these three fall through, and the screen stays as it is.
            switch (coachingSessionContext.sessionType)
            {
                case SessionType.REGULAR:
                    this.Navigate(new Screen42(coachingSessionContext, this.coachingSessionModelCollation));
                    break;
                
                case SessionType.INTERIM:
                    this.Navigate(new Screen43(coachingSessionContext, this.coachingSessionModelCollation));
                    break;

                case SessionType.FINAL:
                    this.Navigate(new Screen44(coachingSessionContext, this.coachingSessionModelCollation));
                    break;
            }
        }
        #endregion

        private void ViewEffectiveQuestions_Click(object sender, RoutedEventArgs e)
        {
            effectiveQuestionWindow?.Close();
            var category = (sender as Button).CommandParameter?.ToString();
            // The category for the window's panel comes from the clicked button's
            // CommandParameter, and the window opens centered at two thirds of this window's size.
            effectiveQuestionWindow = (new Screen46 { Owner = this, panelId = category }).ShowInCenter(this.RenderSize, 2.0 / 3) as Screen46;
        }

        private void ViewAttainmentChart_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter is cast straight to int, so the XAML must supply an integer rather
            // than a string.
            var chart = new GoalAttainmentChart((int)(sender as Button).CommandParameter, this.coachingSessionContext.bothGoalContext);
            this.windowBaseContext.SetPop(chart, false, 7, 6);
        }

        private void ShowToolbox_Click(object sender, RoutedEventArgs e)
        {
            toolboxWindow?.Close();
            // The toolbox opens at 7/9 of this window's size, and its language code
            // is bound to this window's so it follows language switches.
            toolboxWindow = (new Screen48 { Owner = this, DataContext = this.coachingSessionContext.toolCategoryDetailRecords }).ShowInCenter(this.RenderSize, 7.0 / 9.0) as Screen48;
            toolboxWindow.SetBinding(Common.LanguageCodeProperty, new Binding(nameof(this.windowBaseContext.languageCode)) { Source = this.windowBaseContext });
        }

        /// <summary>
        /// Owned child windows that are open get the new language along with this screen.
        /// </summary>
        protected override void ReplaceLanguageForScreen()
        {
            base.ReplaceLanguageForScreen();
            this.effectiveQuestionWindow?.ReplaceLanguageForScreenPublic();
            this.toolboxWindow?.ReplaceLanguageForScreenPublic();
        }
    }
}
