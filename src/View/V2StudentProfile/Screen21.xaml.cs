/*
 * Creates or edits one student's record: the constructor loads it through StudentModelCollation
 * and binds it as DataContext, Confirm validates three text boxes before setting panelId to "2",
 * Back sets it back to "1", and Submit saves the same record through the same collation.
 */
using ECOPES.Model;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Record._ViewModel;
using ECOPES.View.V1LoginAndRegistration;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.V2StudentProfile
{
    public partial class Screen21 : CommonControl.WindowBase
    {
        public Screen21(int studentId = 0) : base(21)
        {
            studentModelCollation = new StudentModelCollation(studentId);
            createStudentRecord = studentModelCollation.RetrieveCreateStudentRecord(out ValueTuple<string, string> retrievingStatus);
            // A null record is swapped for an empty one so the bindings still have an object while
            // the message leads back to Screen15.
            if (createStudentRecord == null)
            {
                createStudentRecord = new CreateStudentRecord();
                windowBaseContext.SetPopMessage(retrievingStatus, NavigateBack, true);
            }
            DataContext = createStudentRecord;

            InitializeComponent();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            var isAllValid = true;
            foreach (var bindingExpression in new System.Windows.Data.BindingExpression[] {
                StudentName.GetBindingExpression(TextBox.TextProperty),
                ClassCode.GetBindingExpression(TextBox.TextProperty),
                ClassNumber.GetBindingExpression(TextBox.TextProperty)
            })
            {
                // UpdateSource writes each box's text into the record and runs its validation; the
                // &= below keeps looping after a failure, so all three boxes are checked and
                // marked in one click.
                bindingExpression.UpdateSource();
                isAllValid &= !bindingExpression.HasValidationError;
            }
            if (!isAllValid) return;

            windowBaseContext.panelId = "2";
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            NavigateBack();
        }

        private async void Submit_Click(object sender, RoutedEventArgs e)
        {
            var savingStatus = await studentModelCollation.Save(createStudentRecord);
            // An id of 0 picks M204 and any other id picks M205 as the code given to SuccessAs.
            windowBaseContext.SetPopMessage(savingStatus.SuccessAs(createStudentRecord.id == 0 ? "M204" : "M205"), NavigateBack, true);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            windowBaseContext.panelId = "1";
        }

        /// <summary>
        /// The unused parameter lets this serve as a message callback as well as a plain call.
        /// </summary>
        private void NavigateBack(object _ = null)
        {
            Navigate(new Screen15());
        }

        readonly StudentModelCollation studentModelCollation;
        readonly CreateStudentRecord createStudentRecord;
    }
}
