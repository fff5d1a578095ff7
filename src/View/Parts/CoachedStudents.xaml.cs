/*
 * Handles the row buttons in a list of coached students. Each button carries the student id as its
 * CommandParameter and a StudentBriefContext as its DataContext. Select and Edit navigate the
 * hosting WindowBase to Screen22 or Screen21. Delete/restore switches a student between ACTIVE and
 * PENDING_DELETED. Approving a deletion asks for confirmation first, then deletes the student and
 * removes its row from the parent CoachAndStudentsRecord. Results and errors are shown through the
 * window's status.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Record._ViewModel;
using ECOPES.View.CommonControl;
using ECOPES.View.V2StudentProfile;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.Parts
{
    /// <summary>
    /// Interaction logic for CoachedStudents.xaml
    /// </summary>
    public partial class CoachedStudents : UserControl
    {
        public CoachedStudents()
        {
            InitializeComponent();
        }

        private WindowBase _baseWindow;
        /// <summary>
        /// Resolved on first use, because the control has no window until it is placed in one; the
        /// result is cached after that.
        /// </summary>
        private WindowBase baseWindow
        {
            get
            {
                if (_baseWindow == null)
                {
                    _baseWindow = (WindowBase)Window.GetWindow(this);
                }
                return _baseWindow;
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            int studentId = GetParameter(sender);
            baseWindow.Navigate(new Screen22(studentId));
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            int studentId = GetParameter(sender);
            baseWindow.Navigate(new Screen21(studentId));
        }

        private void DeleteRestore_Click(object sender, RoutedEventArgs e)
        {
            int studentId = GetParameter(sender);
            var studentBriefContext = (StudentBriefContext)((Button)sender).DataContext;
            // For example, an ACTIVE student becomes PENDING_DELETED, and any other status,
            // PENDING_DELETED included, becomes ACTIVE.
            Status status = studentBriefContext.status == Status.ACTIVE ? Status.PENDING_DELETED : Status.ACTIVE;
            (string code, string value) operationResult = StudentDetailModel.UpdateStatus(studentId, status);
            // On failure the row's status is left unchanged, so the row keeps showing its old
            // state.
            if (!operationResult.IsSuccess())
            {
                baseWindow.windowBaseContext.status = operationResult;
                return;
            }

            if (status == Status.PENDING_DELETED)
            {
                // Only a move to PENDING_DELETED posts a message; a restore to ACTIVE sets none.
                baseWindow.windowBaseContext.status = ("M128", null);
            }
            studentBriefContext.status = status;
        }

        private void ApproveDeletion_Click(object sender, RoutedEventArgs e)
        {
            // DeleteStudent runs only if the user confirms the W129 prompt. The sender is captured
            // so the right row is still known at that point.
            baseWindow.windowBaseContext.SetPopMessage("W129", (_) => DeleteStudent(sender));
        }

        private void DeleteStudent(object sender)
        {
            int studentId = GetParameter(sender);
            var studentBriefContext = (StudentBriefContext)((Button)sender).DataContext;
            var parent = (CoachAndStudentsRecord)DataContext;

            (string code, string value) operationResult = new StudentModelCollation(studentId).Delete();
            baseWindow.windowBaseContext.status = operationResult.SuccessAs("M130");
            // The row is removed from the list only when Delete succeeds; a failure shows in the
            // status message.
            if (operationResult.IsSuccess()) parent.studentBriefContexts.Remove(studentBriefContext);
        }

        private int GetParameter(object button)
        {
            return (int)((Button)button).CommandParameter;
        }
    }
}
