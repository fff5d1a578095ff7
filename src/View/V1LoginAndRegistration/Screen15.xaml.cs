/*
 * The navigation screen shown after login, bound to a UserNavigateContext. Its handlers open other
 * screens, clear the session on logout, delete a coach after confirmation and then re-run the
 * current search, and show the activation-code popup. They also export a student list. The export
 * needs at least one school year and a successfully retrieved list. It then opens an ExportFile
 * popup whose context supplies per-year data, two language templates, and ShowReportStatus as the
 * callback that reports the outcome.
 */
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Model.Users;
using ECOPES.Record;
using ECOPES.Record.Coaching;
using ECOPES.Record._ViewModel;
using ECOPES.View.CommonControl;
using ECOPES.View.Parts;
using ECOPES.View.V2StudentProfile;
using ECOPES.View.V5ProgrammeEvaluation;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.V1LoginAndRegistration
{
    /// <summary>
    /// Interaction logic for Screen15.xaml
    /// </summary>
    public partial class Screen15
    {
        /// <summary>
        /// A base path: each template path appends a language suffix and ".docx", and the order of
        /// templatePaths matches the order of filterKeys.
        /// </summary>
        private const string REPORT_PATH = @"\.\Asset\template\Student List";

        private readonly UserNavigateContext userNavigateContext = new UserNavigateContext();

        public Screen15() : base(15)
        {
            DataContext = userNavigateContext;
            InitializeComponent();
        }

        private void CreateStudentProfile_Click(object sender, RoutedEventArgs e)
        {
            Navigate(new Screen21(0));
        }

        private void ExportStudentList_Click(object sender, RoutedEventArgs e)
        {
            int[] schoolYears = StudentCoachingCollation.PrepareSchoolYears();
            // With no school years there is nothing to export, so E131 is shown and no popup
            // opens.
            if (schoolYears.Length == 0)
            {
                windowBaseContext.status = ("E131", null);
                return;
            }

            (string code, string value) operationResult;
            StudentListRecord[] students = StudentCoachingCollation.Retrieve(out operationResult);
            // A null array means retrieval failed, and the result it reported becomes the status.
            if (students == null)
            {
                windowBaseContext.status = operationResult;
                return;
            }

            // The default filter index is computed lazily from the session language: ZH gives 1
            // and any other language gives 2, which match filterKeys counted from one. The
            // students array is captured, so generateData only adds per-year information to the
            // list already retrieved.
            var exportContext = new ExportContext
            {
                schoolYears = schoolYears,
                titleKey = "S15-1-filenameStudentList",
                fileNameKey = "S15-1-filenameStudentList",
                filterKeys = new string[] { "S00-chineseVersion", "S00-englishVersion" },
                defaultFilterIndex = new Lazy<int>(() => Session.languageCode == LanguageCode.ZH ? 1 : 2),
                templatePaths = new string[] { REPORT_PATH + " (Chi).docx", REPORT_PATH + " (Eng).docx" },
                cancelCommand = windowBaseContext.DISMISS,
                generateData = (int year) => StudentCoachingCollation.SupplyInformation(students, year),
                dataType = typeof(StudentListRecord),
                finalAction = ShowReportStatus
            };

            windowBaseContext.SetPop(new ExportFile(exportContext), false, 3, 3);
        }

        /// <summary>
        /// Any code other than "F0" goes through SuccessAs with M132. The message is posted through
        /// the dispatcher because this may be called from outside the UI thread.
        /// </summary>
        protected void ShowReportStatus((string code, string value) status)
        {
            // For example, ("F0", v) becomes ("E133", v), and the original value is kept.
            if (status.code == "F0")
            {
                status = ("E133", status.value);
            }
            else
            {
                status = status.SuccessAs("M132");
            }

            windowBaseContext.SetPopMessageOnDispatcher(status, null);
        }

        private void DeleteCoach_Click(object sender, RoutedEventArgs e)
        {
            int userId = GetParameter(sender);
            windowBaseContext.SetPopMessage("W126", (_) =>
            {
                (string code, string value) operationResult = UserModelCollation.DeleteCoach(userId);
                // On failure the list is not refreshed, so the coach's row stays visible.
                if (!operationResult.IsSuccess())
                {
                    windowBaseContext.status = operationResult;
                    return;
                }

                // Re-running the instant search with the current text reloads the list, so the
                // deleted coach drops out.
                userNavigateContext.instantSearch.Execute(userNavigateContext.searchText);
                windowBaseContext.status = ("M127", null);
            });
        }

        private void EditUserDetail_Click(object sender, RoutedEventArgs e)
        {
            // This opens the details of the logged-in user, not of a row's user.
            Navigate(new Screen13(Session.currentUserId));
        }

        private void ResetPassword_Click(object sender, RoutedEventArgs e)
        {
            int userId = GetParameter(sender);
            // The row's user id is passed on; Screen14 logs out afterwards when that id matches
            // the current user.
            Navigate(new Screen14(userId));
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            Session.Clear();
            Navigate(new Screen11());
        }

        private void Evaluation_Click(object sender, RoutedEventArgs e)
        {
            Navigate(new Screen51());
        }

        private void ViewActivationCode_Click(object sender, RoutedEventArgs e)
        {
            // The popup shares this screen's UserNavigateContext, so it reads the same data.
            var activationCode = new ActivationCode
            {
                DataContext = userNavigateContext
            };

            windowBaseContext.SetPop(activationCode, false, 1.1, 1.1);
        }

        private int GetParameter(object button)
        {
            return (int)((Button)button).CommandParameter;
        }
    }
}
