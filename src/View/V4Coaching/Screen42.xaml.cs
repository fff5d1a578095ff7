/*
 * Code-behind for a WPF window that edits one regular coaching session of a student, with the
 * loaded CoachingSessionContext as its DataContext. Single field edits are saved at once through
 * partial updates fired by SourceUpdated events, while Submit first runs an explicit validation
 * pass over fixed bindings and the per-small-goal controls produced by item templates. After a
 * confirmation message, Submit sends the whole context and returns to Screen22. Choosing another
 * session in the combo box retrieves it and opens the screen that matches its type, passing on the
 * same collation. The effective-questions and toolbox child windows are kept in fields, so at most
 * one of each stays open, and they follow language changes.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Record._ViewModel;
using ECOPES.View.CommonControl;
using ECOPES.View.V2StudentProfile;
using ECOPES.Wpf.AttachedProperties;

namespace ECOPES.View.V4Coaching
{
    public partial class Screen42 : WindowBase
    {
        /// <summary>
        /// Kept apart from the context because the partial updates and the navigation back to
        /// Screen22 need them directly.
        /// </summary>
        private readonly int studentId;
        private readonly int sessionId;

        /// <summary>
        /// Shared with any screen opened by NavigateTo, so switching sessions reuses the same
        /// collation.
        /// </summary>
        private readonly CoachingSessionModelCollation coachingSessionModelCollation;
        private readonly CoachingSessionContext coachingSessionContext;

        /// <summary>
        /// Each field holds the last child window opened; the click handlers close it before
        /// opening a new one.
        /// </summary>
        private Screen45 effectiveQuestionWindow;
        private Screen48 toolboxWindow;

        /// <summary>
        /// Retrieves the session by id. A failed retrieval, or a session whose type is not REGULAR,
        /// queues a pop message whose callback navigates back, but the window still sets its
        /// DataContext and initializes.
        /// </summary>
        public Screen42(int studentId, int sessionId) : base(42)
        {
            this.studentId = studentId;
            this.sessionId = sessionId;

            coachingSessionModelCollation = new CoachingSessionModelCollation(studentId);
            coachingSessionContext = coachingSessionModelCollation.Retrieve(sessionId, out var status);
            if (status.IsSuccess() == false)
            {
                windowBaseContext.SetPopMessage(status, NavigateBack);
            }
            else if (coachingSessionContext.sessionType != SessionType.REGULAR)
            {
                // The E440 check runs only when retrieval succeeded, because it is an else-if
                // branch.
                windowBaseContext.SetPopMessage(("E440", null), NavigateBack);
            }

            DataContext = coachingSessionContext;

            InitializeComponent();

            // The explicit ErrorFlag binding does not validate on its own, so pushing it once after
            // InitializeComponent shows the date error state as soon as the screen opens.
            SessionDate.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
        }

        /// <summary>
        /// Used by NavigateTo when switching sessions. It reuses an already retrieved context and
        /// collation, so it skips retrieval, the session-type check and the initial ErrorFlag push.
        /// </summary>
        public Screen42(CoachingSessionContext coachingSessionContext, CoachingSessionModelCollation coachingSessionModelCollation) : base(42)
        {
            studentId = coachingSessionContext.studentBrief.id;
            sessionId = coachingSessionContext.sessionId;

            this.coachingSessionModelCollation = coachingSessionModelCollation;
            this.coachingSessionContext = coachingSessionContext;

            DataContext = this.coachingSessionContext;

            InitializeComponent();
        }

        private void SessionId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking the session already shown does nothing, so the screen is not rebuilt for its
            // own session.
            var item = (Record.Coaching.CoachingSessionBrief)(sender as ComboBox).SelectedItem;
            if (item == null || item.sessionId == coachingSessionContext.sessionId)
            {
                return;
            }

            // A retrieval failure shows the status and returns to the student screen, leaving this
            // session unchanged.
            var context = coachingSessionModelCollation.Retrieve(item.sessionId, out var status);
            if (status.IsSuccess() == false)
            {
                windowBaseContext.SetPopMessage(status, NavigateBack);
                return;
            }

            NavigateTo(context);
        }

        /// <summary>
        /// Persists only the "sessionDate" field, by name, against the stored student and session
        /// ids.
        /// </summary>
        private void SessionDate_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // The explicit ErrorFlag binding only re-checks when pushed,
            // so the flag is refreshed here before deciding whether to persist; an invalid date is
            // kept on screen but never saved.
            var bindingExpression = SessionDate.GetBindingExpression(Placeholder.ErrorFlagProperty);
            bindingExpression.UpdateSource();
            if (bindingExpression.HasValidationError)
            {
                return;
            }

            CoachingSessionModel.UpdatePartially(studentId, sessionId, "sessionDate", coachingSessionContext.sessionDate);
        }

        private void Remark_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Remarks are saved through the collation using the whole context rather than a single
            // named field.
            CoachingSessionModelCollation.UpdatePartially(coachingSessionContext);
        }

        private void Token_KeyDown(object sender, KeyEventArgs e)
        {
            // Marking the key as handled stops further processing of Enter, so it moves focus to
            // the next control instead.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                (sender as TextBox).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void Token_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            var textBox = (TextBox)sender;
            // The field name comes from the TextBox Name run through ToCamelCase, so the token
            // boxes must be named after the model fields they save.
            var propertyName = textBox.Name.ToCamelCase();
            // int.Parse throws if the box text is not an integer when the source updates.
            var value = int.Parse(textBox.Text);
            UpdateTokens(propertyName, value);
        }

        private void UpdateTokens(string propertyName, int value)
        {
            // Every token change re-pushes the TokenBalance error flag so its error display is
            // recalculated. The value is saved whether or not that flag reports an error.
            var bindingExpression = TokenBalance.GetBindingExpression(Placeholder.ErrorFlagProperty);
            bindingExpression.UpdateSource();

            CoachingSessionModel.UpdatePartially(studentId, sessionId, propertyName, value);
        }

        private void Submit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // On failure no confirmation is shown; Validate has already marked the fields and
            // scrolled to the first error.
            if (Validate() == false)
            {
                return;
            }

            // W433 asks for confirmation, and only its callback submits. The resulting status,
            // mapped to M434 by SuccessAs, is then shown, and closing that message navigates back.
            windowBaseContext.SetPopMessage("W433", (_) =>
            {
                var status = coachingSessionModelCollation.Submit(coachingSessionContext);
                windowBaseContext.SetPopMessage(status.SuccessAs("M434"), NavigateBack);
            });
        }

        private bool Validate()
        {
            // Six fixed bindings. The capacity of 40 is only the starting size, and entries for
            // each small goal are appended below.
            var bindingExpressions = new System.Collections.Generic.List<BindingExpression>(40)
            {
                SessionDate.GetBindingExpression(Placeholder.ErrorFlagProperty),
                EvaluationRemark.GetBindingExpression(TextBox.TextProperty),
                AnticipateRemark.GetBindingExpression(TextBox.TextProperty),
                TokenEarned.GetBindingExpression(TextBox.TextProperty),
                TokenRedeemed.GetBindingExpression(TextBox.TextProperty),
                TokenBalance.GetBindingExpression(Placeholder.ErrorFlagProperty),
            };

            // The review and plan collections are both indexed by the smallGoals count, so index i
            // is looked up in each list.
            var smallGoalCount = coachingSessionContext.bothGoalContext.smallGoals.Count;
            for (var i = 0; i < smallGoalCount; i++)
            {
                var dataTemplate = SmallGoalReviewCollection.ItemTemplate;
                // ContainerFromIndex returns null for items whose containers have not been
                // generated. Those items and collapsed or hidden containers are not validated.
                var container = (System.Windows.Controls.ContentPresenter)SmallGoalReviewCollection.ItemContainerGenerator.ContainerFromIndex(i);
                if (container != null && container.Visibility == System.Windows.Visibility.Visible)
                {
                    var control = (ECOPES.View.Parts.SmallGoalDetail)dataTemplate.FindName("SmallGoalDetail", container);
                    bindingExpressions.Add(control.ParticipationGroup.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty));
                }

                dataTemplate = SmallGoalPlanCollection.ItemTemplate;
                container = (System.Windows.Controls.ContentPresenter)SmallGoalPlanCollection.ItemContainerGenerator.ContainerFromIndex(i);
                if (container != null && container.Visibility == System.Windows.Visibility.Visible)
                {
                    var control = (ECOPES.View.Parts.SmallGoalDetail)dataTemplate.FindName("SmallGoalDetail", container);
                    bindingExpressions.Add(control.CurrentPlan.GetBindingExpression(TextBox.TextProperty));
                }
            }

            // Only session 1 also validates the start date of each small goal's info control.
            if (coachingSessionContext.sessionId == 1)
            {
                var dataTemplate = SmallGoalInfoCollection.ItemTemplate;
                for (var i = 0; i < smallGoalCount; i++)
                {
                    var container = (System.Windows.Controls.ContentPresenter)SmallGoalInfoCollection.ItemContainerGenerator.ContainerFromIndex(i);
                    // As in the review and plan loops, an item not generated yet has no container
                    // and is skipped.
                    if (container == null) continue;
                    var control = (ECOPES.View.Parts.SmallGoalInfo)dataTemplate.FindName("SmallGoalInfoControl", container);
                    bindingExpressions.Add(control.StartDate.GetBindingExpression(DatePicker.SelectedDateProperty));
                }
            }

            var isValid = true;
            System.Windows.FrameworkElement focusTarget = null;
            // Every expression is pushed, with no early exit, so all invalid fields show their
            // error state. Only the first failing target is remembered for scrolling.
            for (var i = 0; i < bindingExpressions.Count; i++)
            {
                var bindingExpression = bindingExpressions[i];
                bindingExpression.UpdateSource();
                isValid &= !bindingExpression.HasValidationError;
                if (focusTarget == null && bindingExpression.HasValidationError)
                {
                    focusTarget = bindingExpression.Target as System.Windows.FrameworkElement;
                }
            }

            // Scrolls the first invalid control into view, if there is one.
            focusTarget?.BringIntoView();

            if (coachingSessionContext.sessionId == 1)
            {
                // Session 1 also needs at least one small goal in progress. Otherwise E425 is set
                // as the status and validation fails even when every field passed.
                var anyOngoing = coachingSessionContext.bothGoalContext.smallGoals.Any(o => o.isInProgress == true);
                if (!anyOngoing)
                {
                    isValid = false;
                    windowBaseContext.status = ("E425", null);
                }
            }

            return isValid;
        }
        private void Back_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigateBack();
        }

        /// <summary>
        /// The ignored optional parameter lets this method also serve as a pop-message callback.
        /// </summary>
        private void NavigateBack(object _ = null)
        {
            Navigate(new Screen22(studentId));
        }

        private void NavigateTo(CoachingSessionContext coachingSessionContext)
        {
            switch (coachingSessionContext.sessionType)
            {
                case SessionType.REGULAR:
                    Navigate(new Screen42(coachingSessionContext, coachingSessionModelCollation));
                    break;

                case SessionType.INTERIM:
                    Navigate(new Screen43(coachingSessionContext, coachingSessionModelCollation));
                    break;

                case SessionType.FINAL:
                    Navigate(new Screen44(coachingSessionContext, coachingSessionModelCollation));
                    break;

                // Any other session type leaves the current screen open.
                default:
                    break;
            }
        }

        private void ShowEffectiveQuestions_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing the previous window first keeps only one effective-questions window open.
            effectiveQuestionWindow?.Close();

            // The button's CommandParameter selects the panel to show; a missing parameter leaves
            // panelId null.
            var targetName = (sender as System.Windows.Controls.Button).CommandParameter?.ToString();
            // Sized at two thirds of this window's RenderSize and centred on it. The result is
            // cast back to keep the reference.
            effectiveQuestionWindow = new Screen45
            {
                Owner = this,
                panelId = targetName
            }.ShowInCenter(RenderSize, 2.0 / 3.0) as Screen45;
        }

        private void ShowToolbox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            toolboxWindow?.Close();

            toolboxWindow = new Screen48
            {
                Owner = this,
                DataContext = coachingSessionContext.toolCategoryDetailRecords
            }.ShowInCenter(RenderSize, 7.0 / 9.0) as Screen48;
            // Binding the language code to this window's context makes the toolbox follow language
            // switches made here.
            toolboxWindow.SetBinding(Common.LanguageCodeProperty, new Binding(nameof(windowBaseContext.languageCode)) { Source = windowBaseContext });
        }

        protected override void ReplaceLanguageForScreen()
        {
            base.ReplaceLanguageForScreen();

            // Passes the language refresh on to each child window that has been opened; a field
            // that is still null is skipped.
            effectiveQuestionWindow?.ReplaceLanguageForScreenPublic();
            toolboxWindow?.ReplaceLanguageForScreenPublic();
        }
    }
}
