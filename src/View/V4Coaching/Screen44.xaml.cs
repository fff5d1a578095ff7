/*
 * Shows a FINAL coaching session for one student and saves edits as they are made. The session is
 * either loaded by id through CoachingSessionModelCollation or handed in already retrieved, and
 * the CoachingSessionContext becomes the DataContext for the XAML bindings. The session date and
 * token fields are written back one at a time through CoachingSessionModel.UpdatePartially, keyed
 * by studentId and sessionId. The future plan is saved through the collation's static
 * UpdatePartially, and the whole session is saved by Submit once Validate passes. Picking another
 * session in the selector opens the screen for its session type, while Back and each load failure
 * return to Screen22 for the same student.
 */
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Record.Common;
using ECOPES.View.CommonControl;
using ECOPES.View.Parts;
using ECOPES.View.V2StudentProfile;
using ECOPES.Wpf.AttachedProperties;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace ECOPES.View.V4Coaching
{
    /// <summary>
    /// Screen44.xaml 的互動邏輯
    /// </summary>
    public partial class Screen44 : WindowBase
    {
        /// <summary>
        /// Keys for every single-field save and for the return to Screen22; they are fixed for the
        /// life of this screen.
        /// </summary>
        private readonly int studentId, sessionId;
        /// <summary>
        /// Per-student collation, passed on to the next screen by NavigateTo so that switching
        /// sessions reuses it.
        /// </summary>
        private readonly CoachingSessionModelCollation coachingSessionModelCollation;
        /// <summary>
        /// Bound as DataContext, so edits in the XAML change this object directly before any save
        /// handler reads it.
        /// </summary>
        private readonly CoachingSessionContext coachingSessionContext;

        /// <summary>
        /// The child windows currently open; each is closed before a new one is opened and is sent
        /// language changes in ReplaceLanguageForScreen.
        /// </summary>
        private Screen47 effectiveQuestionWindow;
        private Screen48 toolboxWindow;

        /// <summary>
        /// Loads the session by id. A failed load or a session type other than FINAL shows a
        /// message whose callback returns to Screen22.
        /// </summary>
        public Screen44(int studentId, int sessionId) : base(44)
        {
            this.studentId = studentId;
            this.sessionId = sessionId;
            this.coachingSessionModelCollation = new CoachingSessionModelCollation(studentId);
            this.coachingSessionContext = coachingSessionModelCollation.Retrieve(sessionId, out var result);
            if (!result.IsSuccess())
            {
                windowBaseContext.SetPopMessage(result, NavigateBack);
            } else if(coachingSessionContext.sessionType != SessionType.FINAL)
            {
                windowBaseContext.SetPopMessage(("E440", null), NavigateBack);
            } else
            {
                // On success the timeline is set to view-only, and evaluation, anticipation and
                // remark are cleared so that this screen starts them empty.
                this.coachingSessionContext.coachingTimelineContext.access = Access.VIEW;
                this.coachingSessionContext.evaluation = null;
                this.coachingSessionContext.anticipation = null;
                this.coachingSessionContext.remark = null;
            }

            this.DataContext = this.coachingSessionContext;

            InitializeComponent();

            // SessionDate exists only after InitializeComponent, so its error flag binding is
            // pushed here once so that the loaded date is validated at once.
            this.SessionDate.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();

        }

        /// <summary>
        /// Used by NavigateTo for an already retrieved session; it clears the same three fields but
        /// leaves coachingTimelineContext.access as retrieved and makes no session type check.
        /// </summary>
        public Screen44(CoachingSessionContext coachingSessionContext, CoachingSessionModelCollation coachingSessionModelCollation) : base(44)
        {
            this.studentId = coachingSessionContext.studentBrief.id;
            this.sessionId = coachingSessionContext.sessionId;
            this.coachingSessionModelCollation = coachingSessionModelCollation;
            this.coachingSessionContext = coachingSessionContext;
            this.coachingSessionContext.evaluation = null;
            this.coachingSessionContext.anticipation = null;
            this.coachingSessionContext.remark = null;
            this.DataContext = this.coachingSessionContext;

            InitializeComponent();

        }

        //
        // UI behavior
        //
        private void SessionId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (CoachingSessionBrief)((ComboBox)sender).SelectedItem;
            // A null item or the current session is ignored, so selecting the session already
            // shown does not retrieve it again.
            if (selectedItem == null || selectedItem.sessionId == this.coachingSessionContext.sessionId)
                return;

            var coachingSessionContext = coachingSessionModelCollation.Retrieve(selectedItem.sessionId, out var result);
            if (!result.IsSuccess())
            {
                windowBaseContext.SetPopMessage(result, NavigateBack);
                return;
            }

            // The screen is chosen by the new session's type, which need not be FINAL.
            NavigateTo(coachingSessionContext);
        }

        private void SessionDate_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // The error flag is refreshed first, and the date is stored only when it passes
            // validation.
            var bindingExpression = this.SessionDate.GetBindingExpression(Placeholder.ErrorFlagProperty);
            bindingExpression.UpdateSource();
            if (bindingExpression.HasValidationError)
                return;

            // Only the sessionDate column is written, under the name taken from nameof.
            CoachingSessionModel.UpdatePartially(studentId, sessionId, nameof(coachingSessionContext.sessionDate), coachingSessionContext.sessionDate);
        }

        private void FuturePlan_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Unlike the date and tokens, the whole context is handed to the collation.
            CoachingSessionModelCollation.UpdatePartially(this.coachingSessionContext);
        }

        private void Token_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key as handled stops the TextBox from processing Return itself;
                // focus then moves to the next control.
                e.Handled = true;
                ((TextBox)sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void Token_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            var textBox = (TextBox)sender;
            // The TextBox name, run through ToCamelCase, is the property name that is saved, so
            // renaming a token box in XAML changes which field is written.
            var propertyName = textBox.Name.ToCamelCase();
            var value = int.Parse(textBox.Text);
            UpdateTokens(propertyName, value);
        }

        private void UpdateTokens(string propertyName, int value)
        {
            // The balance error flag is refreshed before the earned or redeemed value is stored.
            var balanceExpression = this.TokenBalance.GetBindingExpression(Placeholder.ErrorFlagProperty);
            balanceExpression.UpdateSource();

            CoachingSessionModel.UpdatePartially(studentId, sessionId, propertyName, value);
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            if (!Validate())
                return;

            // W433 is shown first, and Submit runs only in its callback. Its result, passed
            // through SuccessAs with M434, is shown with NavigateBack as the next callback.
            windowBaseContext.SetPopMessage("W433", _ =>
            {
                var result = coachingSessionModelCollation.Submit(coachingSessionContext);
                windowBaseContext.SetPopMessage(result.SuccessAs("M434"), NavigateBack);
            });

        }

        /// <summary>
        /// The list holds 7 fixed expressions plus 2 per small goal, so 3 small goals give 13; the
        /// 30 is only the starting capacity.
        /// </summary>
        private bool Validate()
        {
            // Fixed fields first, then two expressions per small goal; the first invalid control
            // in this order is the one brought into view.
            var bindingExpressions = new List<BindingExpression>(30)
            {
                SessionDate.GetBindingExpression(Placeholder.ErrorFlagProperty),
                BigGoalEvaluationControl.Progress.GetBindingExpression(TextBox.TextProperty),
                BigGoalEvaluationControl.Attainment.GetBindingExpression(Selector.SelectedIndexProperty),
                FuturePlan.GetBindingExpression(TextBox.TextProperty),
                TokenEarned.GetBindingExpression(TextBox.TextProperty),
                TokenRedeemed.GetBindingExpression(TextBox.TextProperty),
                TokenBalance.GetBindingExpression(Placeholder.ErrorFlagProperty)
            };

            int rowCount = coachingSessionContext.bothGoalContext.smallGoals.Count;
            for (int i = 0; i < rowCount; i++)
            {
                // Each small goal row's GoalEvaluation is found by name inside its item container,
                // so that its Progress and Attainment bindings can be checked.
                var container = (ContentPresenter)this.SmallGoalEvaluationCollection.ItemContainerGenerator.ContainerFromIndex(i);
                var smallGoalEvaluationControl = (GoalEvaluation)SmallGoalEvaluationCollection.ItemTemplate.FindName("SmallGoalEvaluationControl", container);
                bindingExpressions.Add(smallGoalEvaluationControl.Progress.GetBindingExpression(TextBox.TextProperty));
                bindingExpressions.Add(smallGoalEvaluationControl.Attainment.GetBindingExpression(Selector.SelectedIndexProperty));
            }

            bool isSuccess = true;
            FrameworkElement firstInvalidControl = null;
            for (int i = 0; i < bindingExpressions.Count; i++)
            {
                var bindingExpression = bindingExpressions[i];
                // Every expression is updated, with no early exit, so that each invalid control
                // shows its error. For example, if FuturePlan and a small goal's Progress both
                // fail, FuturePlan is the one brought into view.
                bindingExpression.UpdateSource();
                isSuccess &= !bindingExpression.HasValidationError;
                if (firstInvalidControl == null && bindingExpression.HasValidationError)
                    firstInvalidControl = bindingExpression.Target as FrameworkElement;
            }
            firstInvalidControl?.BringIntoView();

            return isSuccess;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            const string REPORT_PATH = @"\.\Asset\template\Final Evaluation";

            // The two filter keys and the two template paths are in the same order.
            // defaultFilterIndex counts from 1, so ZH picks the Chinese entry and any other
            // language picks English.
            var exportContext = new ExportContext()
            {

                titleKey = "S44-1-filenameFinal",
                fileNameKey = "S44-1-filenameFinal",
                filterKeys = new string[] { "S00-chineseVersion", "S00-englishVersion" },
                defaultFilterIndex = new Lazy<int>(() => Record.Session.languageCode == LanguageCode.ZH ? 1 : 2),
                templatePaths = new string[]
                {
                    REPORT_PATH + " (Chi).docx",
                    REPORT_PATH + " (Eng).docx"
                },
                cancelCommand = windowBaseContext.DISMISS,
                generateData = (i => CoachingEvaluationModel.Transform(coachingSessionContext, FindResource("S40-exportChartTitle").ToString(), i)),
                dataType = typeof(EvaluationSessionRecord),
                finalAction = ShowReportStatus
            };
            // The export dialog opens in the pop layer, not the top layer, sized 3 by 3.
            windowBaseContext.SetPop(new ExportFile(exportContext), false, 3, 3);
        }

        /// <summary>
        /// An Item1 of F0 becomes E466 and keeps Item2; any other status is passed through
        /// SuccessAs with M465, then shown through the dispatcher variant.
        /// </summary>
        private void ShowReportStatus((string, string) status)
        {
            if (status.Item1 == "F0")
                status = ("E466", status.Item2);
            else
                status =status.SuccessAs("M465");

            this.windowBaseContext.SetPopMessageOnDispatcher(status, null, true);
        }

        private void Back_Click(object sender, RoutedEventArgs e) => NavigateBack();

        /// <summary>
        /// The unused optional parameter lets this method serve both as a pop message callback and
        /// as a plain call.
        /// </summary>
        private void NavigateBack(object _ = null)
        {
            Navigate(new Screen22(studentId));
        }

        private void NavigateTo(CoachingSessionContext coachingSessionContext)
        {
            // A session type with no case here leaves the screen unchanged.
            switch (coachingSessionContext.sessionType)
            {
                case SessionType.REGULAR:
                    Navigate(new Screen42(coachingSessionContext, this.coachingSessionModelCollation));
                    break;
                case SessionType.INTERIM:
                    Navigate(new Screen43(coachingSessionContext, this.coachingSessionModelCollation));
                    break;
                case SessionType.FINAL:
                    Navigate(new Screen44(coachingSessionContext, this.coachingSessionModelCollation));
                    break;
            }
        }
        private void ViewEffectiveQuestions_Click(object sender, RoutedEventArgs e)
        {
            // Any earlier instance is closed first, so at most one is tracked. The panelId comes
            // from the clicked button's CommandParameter and may be null.
            effectiveQuestionWindow?.Close();
            var activePanelId = ((Button)sender).CommandParameter?.ToString();
            effectiveQuestionWindow = new Screen47()
            {
                Owner = this,
                panelId = activePanelId,
            }.ShowInCenter(this.RenderSize, 4.0 / 6) as Screen47;
        }
        private void ViewAttainmentChart_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter must hold a boxed int, because the cast unboxes it directly.
            var isBigGoalOnly = (int)((Button)sender).CommandParameter;
            var control = new GoalAttainmentChart(isBigGoalOnly, this.coachingSessionContext.bothGoalContext);
            windowBaseContext.SetPop(control, false, 7, 6);
        }

        private void ShowToolbox_Click(object sender, RoutedEventArgs e)
        {
            toolboxWindow?.Close();
            // The toolbox shows the session's toolCategoryDetailRecords, and its language code is
            // then bound to this screen's windowBaseContext so that it follows language switches.
            toolboxWindow = new Screen48() { Owner = this, DataContext=this.coachingSessionContext.toolCategoryDetailRecords }.ShowInCenter(this.RenderSize, 7.0 / 9.0) as Screen48;
            toolboxWindow.SetBinding(Common.LanguageCodeProperty, new System.Windows.Data.Binding("languageCode") { Source = this.windowBaseContext });
        }

        protected override void ReplaceLanguageForScreen()
        {
            // Open child windows are updated too; a window never opened is skipped by the null
            // check.
            base.ReplaceLanguageForScreen();
            this.effectiveQuestionWindow?.ReplaceLanguageForScreenPublic();
            this.toolboxWindow?.ReplaceLanguageForScreenPublic();
        }
    }
}
