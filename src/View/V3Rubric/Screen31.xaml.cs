/*
 * Walks one student through the rubric questions of one area of concern. The constructor retrieves
 * a NeedsAssessmentRubricContext through StudentRubricModelCollation and binds it once; every
 * later jump merges a newly retrieved context into that same object through Update, so the
 * bindings keep working. While access is EDIT, moving on saves the current question first, and a
 * failed save stops the move. Submit and Edit change the stored submission time after a
 * confirmation message, and UpdateWarningCodes runs after each step that can change access.
 */
using ECOPES.Entity;
using ECOPES.Model;
using ECOPES.Model.Rubric;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;
using ECOPES.View.Parts;
using ECOPES.View.V2StudentProfile;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ECOPES.View.V3Rubric
{
    using Model.Extension;

    public partial class Screen31 : CommonControl.WindowBase
    {
        public Screen31(int studentId, int areaOfConcernId) : base(31)
        {
            this.studentId = studentId;
            this.areaOfConcernId = areaOfConcernId;
            studentRubricModelCollation = new StudentRubricModelCollation(studentId, areaOfConcernId);
            needsAssessmentRubricContext = studentRubricModelCollation.RetrieveQuestion(null, out ValueTuple<string, string> retrievingStatus);
            if (!retrievingStatus.IsSuccess())
            {
                // On failure an empty context is bound so the XAML still has an object, and the
                // message's callback returns to Screen22.
                needsAssessmentRubricContext = new NeedsAssessmentRubricContext();
                windowBaseContext.SetPopMessage(retrievingStatus, NavigateBack, false);
            }
            DataContext = needsAssessmentRubricContext;
            // Skips the instruction panels when the instruction was already read.
            if (needsAssessmentRubricContext.isInstructionRead) windowBaseContext.panelId = "3";

            UpdateWarningCodes();

            InitializeComponent();
        }

        private void Proceed_Click(object sender, RoutedEventArgs e)
        {
            var instructionPanelId = (sender as Button).CommandParameter.ToString();
            windowBaseContext.panelId = instructionPanelId;
            // Only a move to panel "3" while the instruction is unread calls SetSubmissionTime
            // with null; any other move just switches panels.
            if (needsAssessmentRubricContext.isInstructionRead || instructionPanelId != "3") return;
            var updatingSubmissionTimeStatus = StudentRubricQuestionnaireModel.SetSubmissionTime(studentId, areaOfConcernId, null);
            // The flag is set only on success, so a failed update is tried again on the next move
            // to panel "3".
            if (updatingSubmissionTimeStatus.IsSuccess()) needsAssessmentRubricContext.isInstructionRead = true;
        }

        private void NextWithSave_Click(object sender, RoutedEventArgs e)
        {
            if (needsAssessmentRubricContext.access == Access.EDIT)
            {
                var savingStatus = studentRubricModelCollation.SaveQuestion(needsAssessmentRubricContext);
                if (!savingStatus.IsSuccess())
                {
                    // E301 replaces the save status and the screen stays on the current question.
                    windowBaseContext.status = savingStatus.ErrorAs("E301");
                    return;
                }
            }
            // With currentQuestionDisplayIndex 3 this reads allQuestionIds[3], while
            // JumpToPrevious_Click reads allQuestionIds[1], so the two buttons read the entries on
            // either side of position 2.
            var questionIdToJump = needsAssessmentRubricContext.allQuestionIds[needsAssessmentRubricContext.currentQuestionDisplayIndex];
            JumpToQuestion(questionIdToJump);
        }

        private void SubmitOrEdit_Click(object sender, RoutedEventArgs e)
        {
            // from edit mode to view mode
            if (needsAssessmentRubricContext.access == Access.EDIT)
            {
                var savingStatus = studentRubricModelCollation.SaveQuestion(needsAssessmentRubricContext);
                if (!savingStatus.IsSuccess())
                {
                    windowBaseContext.status = savingStatus.ErrorAs("E301");
                    return;
                }
                // The button's key is captured in the lambda because the message callback receives
                // its own argument, which this branch ignores.
                var confirmTextKey = (sender as Button).CommandParameter.ToString();
                windowBaseContext.SetPopMessage("W302", _ => SetAsSubmittedOrEditable(confirmTextKey));
            }
            else windowBaseContext.SetPopMessage("W304", SetAsSubmittedOrEditable);
        }

        private void SetAsSubmittedOrEditable(object confirmTextKey)
        {
            // EDIT access makes this a submission, passing true to SetSubmissionTime; any other
            // access passes false.
            var setAsSubmitted = needsAssessmentRubricContext.access == Access.EDIT;
            var settingStatus = StudentRubricQuestionnaireModel.SetSubmissionTime(studentId, areaOfConcernId, setAsSubmitted);
            if (!settingStatus.IsSuccess())
            {
                windowBaseContext.status = settingStatus;
                return;
            }
            if (setAsSubmitted)
            {
                windowBaseContext.SetPopMessage(("M303", null), NavigateBack, false, confirmTextKey as string, null);
            }
            else windowBaseContext.status = ("M305", null);
            // The local submissionTime follows the stored change without retrieving the question
            // again: the current time on submit, DateTime.MinValue otherwise.
            needsAssessmentRubricContext.submissionTime = setAsSubmitted ? DateTime.Now : DateTime.MinValue;

            UpdateWarningCodes();
        }
        
        private void JumpToExecutiveSkill_Click(object sender, RoutedEventArgs e)
        {
            var studentExecutiveSkillProgress = (StudentExecutiveSkillProgress)(sender as Button).CommandParameter;
            if (!studentExecutiveSkillProgress.isCompleted) return;
            var questionIdToJump = studentRubricModelCollation.GetNextQuestionId(studentExecutiveSkillProgress.executiveSkillId);
            JumpToQuestion(questionIdToJump);
        }

        private void JumpToPrevious_Click(object sender, RoutedEventArgs e)
        {
            var newIndex = needsAssessmentRubricContext.currentQuestionDisplayIndex - 1;
            var questionIdToJump = needsAssessmentRubricContext.allQuestionIds[newIndex - 1];
            JumpToQuestion(questionIdToJump);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (needsAssessmentRubricContext.access == Access.EDIT)
            {
                // Back does not save, so in EDIT access it first asks with W310 before leaving.
                windowBaseContext.SetPopMessage(WARNING_CODE, NavigateBack);
            }
            else NavigateBack();
        }

        private void JumpToQuestion(int questionId)
        {
            var newContext = studentRubricModelCollation.RetrieveQuestion(questionId, out ValueTuple<string, string> retrievingStatus);
            if (!retrievingStatus.IsSuccess())
            {
                windowBaseContext.status = retrievingStatus;
                return;
            }
            // The field is readonly and is the DataContext, so the new data is merged into it
            // instead of replacing it.
            needsAssessmentRubricContext.Update(newContext);

            UpdateWarningCodes();

            // Each jump fades ExecutiveSkillPanel in from opacity 0 to 1 over one second.
            var doubleAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(1)));
            ExecutiveSkillPanel.BeginAnimation(OpacityProperty, doubleAnimation);
        }

        private void NavigateBack(object _ = null)
        {
            Navigate(new Screen22(studentId));
        }

        const string WARNING_CODE = "W310";
        /// <summary>
        /// In EDIT access shutdown and logout show W310; otherwise both codes are cleared, so each
        /// access change has to be followed by this call.
        /// </summary>
        private void UpdateWarningCodes()
        {
            if (needsAssessmentRubricContext.access == Access.EDIT)
            {
                windowBaseContext.shutdownMessageCode = WARNING_CODE;
                windowBaseContext.logoutMessageCode = WARNING_CODE;
            }
            else
            {
                windowBaseContext.shutdownMessageCode = null;
                windowBaseContext.logoutMessageCode = null;
            }
        }

        readonly int studentId;
        readonly int areaOfConcernId;
        readonly StudentRubricModelCollation studentRubricModelCollation;
        readonly NeedsAssessmentRubricContext needsAssessmentRubricContext;
    }
}
