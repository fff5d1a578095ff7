/*
 * Shows a student's needs-assessment results, lets remarks be edited and saved, and exports data
 * and a report. The constructor loads a NeedsAssessmentResultContext through a collation with area
 * of concern id 0 and binds it; Edit sets EDIT access, Save stores remarks and confirms them, and
 * isEditing drives both the Back warning and the shutdown and logout codes. Both exports hand an
 * ExportContext to an ExportFile pop: the questionnaire export relies on PrepareExportingData
 * filling studentQuestionRecords and submissionTime, which its generateGridData lambda then reads,
 * while the report export builds its data straight from the context.
 */
using ECOPES.Entity;
using ECOPES.Model;
using ECOPES.Model.Rubric;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;
using ECOPES.View.CommonControl;
using ECOPES.View.Parts;
using ECOPES.View.V2StudentProfile;
using System;
using System.Windows;
using System.Windows.Controls;
using ECOPES.Record.Abstract;

namespace ECOPES.View.V3Rubric
{
    using Model.Extension;

    public partial class Screen32 : CommonControl.WindowBase
    {
        public Screen32(int studentId) : base(32)
        {
            this.studentId = studentId;
            // Area id 0 is passed here; the questionnaire export builds a second collation with
            // the selected area's id.
            studentRubricModelCollation = new StudentRubricModelCollation(studentId, 0);
            needsAssessmentResultContext = studentRubricModelCollation.RetrieveResult(out ValueTuple<string, string> retrievingStatus);
            if (!retrievingStatus.IsSuccess())
            {
                windowBaseContext.SetPopMessage(retrievingStatus, NavigateBack, false);
            }
            DataContext = needsAssessmentResultContext;
            UpdateWarningCodes();
            
            InitializeComponent();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (needsAssessmentResultContext.isEditing)
            {
                windowBaseContext.SetPopMessage(WARNING_CODE, NavigateBack);
            }
            else NavigateBack();
        }
        
        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            // The filter pop is given this screen's context, so it works on the same bound object.
            var areaOfConcernFilter = new AreaOfConcernFilter(windowBaseContext)
            {
                DataContext = needsAssessmentResultContext,
            };
            windowBaseContext.SetPop(areaOfConcernFilter, false, 1.6, 2);
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            needsAssessmentResultContext.access = Access.EDIT;

            // UpdateWarningCodes reads isEditing after the access change.
            UpdateWarningCodes();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var savingStatus = studentRubricModelCollation.SaveRemark(needsAssessmentResultContext);
            if (!savingStatus.IsSuccess())
            {
                windowBaseContext.status = savingStatus;
                return;
            }
            windowBaseContext.status = ("M307", null);
            // ConfirmRemark runs only after a successful save; on failure the editing state and
            // warning codes stay as they were.
            needsAssessmentResultContext.ConfirmRemark();

            UpdateWarningCodes();
        }

        /// <summary>
        /// Report templates are this path plus " (Chi).docx" or " (Eng).docx", in the order of
        /// filterKeys.
        /// </summary>
        const string REPORT_PATH = @"\.\Asset\template\Needs Assessment Result";
        private void ExportData_Click(object sender, RoutedEventArgs e)
        {
            // Clears records from any earlier export so grid data is never built from them.
            studentQuestionRecords = null;
            // defaultFilterIndex yields 1 for Chinese and 2 otherwise, matching the order of
            // filterKeys and templatePaths, and Lazy defers reading Session.languageCode until it
            // is first used; generateGridData reads studentQuestionRecords and submissionTime when
            // it runs, so it sees whatever PrepareExportingData stored.
            var exportContext = new ExportContext
            {
                areaOfConcerns = RubricAreaOfConcernModel.Transform(needsAssessmentResultContext.shownQuestionnaires),
                titleKey = "S32-1-filenameQuestionnaire",
                fileNameKey = "S32-1-filenameQuestionnaire",
                argumentGenerator = GenerateFilenameArgument,
                filterKeys = new string[] { "S00-chineseVersion", "S00-englishVersion" },
                defaultFilterIndex = new Lazy<int>(() => Session.languageCode == LanguageCode.ZH ? 1 : 2),
                templatePaths = new string[] { TEMPLATE_PATH + " (Chi).xlsx", TEMPLATE_PATH + " (Eng).xlsx" },
                cancelCommand = windowBaseContext.DISMISS,
                generateGridData = (i) => StudentRubricQuestionModel.Transform(i, studentQuestionRecords, needsAssessmentResultContext.studentBrief, submissionTime, "---;---"),
                preparation = PrepareExportingData,
                finalAction = ShowReportStatus,
            };
            windowBaseContext.SetPop(new ExportFile(exportContext), false, 3, 3);
        }

        private void ExportReport_Click(object sender, RoutedEventArgs e)
        {
            // The report has no preparation step: generateData builds its data, typed as
            // StudentAverageRatingRecord, straight from the whole result context for the chosen
            // index.
            var exportContext = new ExportContext
            {
                titleKey = "S32-1-filenameNeedsAssessment",
                fileNameKey = "S32-1-filenameNeedsAssessment",
                filterKeys = new string[] { "S00-chineseVersion", "S00-englishVersion" },
                defaultFilterIndex = new Lazy<int>(() => Session.languageCode == LanguageCode.ZH ? 1 : 2),
                templatePaths = new string[] { REPORT_PATH + " (Chi).docx", REPORT_PATH + " (Eng).docx" },
                cancelCommand = windowBaseContext.DISMISS,
                generateData = (i) => StudentRubricQuestionnaireModel.Transform(needsAssessmentResultContext, i),
                dataType = typeof(StudentAverageRatingRecord),
                finalAction = ShowReportStatus,
            };
            windowBaseContext.SetPop(new ExportFile(exportContext), false, 3, 3);
        }

        private void NavigateBack(object _ = null)
        {
            Navigate(new Screen22(studentId));
        }

        /// <summary>
        /// The {0} placeholder stays in the template path; PrepareExportingData sets
        /// exportContext.pathArgument, so abbreviation X and English name Example give "X.
        /// Example".
        /// </summary>
        const string TEMPLATE_PATH = @"\.\Asset\template\{0}";
        /// <summary>
        /// Returns a one-element array with the selected area's name: Tc when the language is ZH,
        /// En for any other language.
        /// </summary>
        private static string[] GenerateFilenameArgument(ExportContext exportContext)
        {
            var currentAreaOfConcern = exportContext.areaOfConcerns[exportContext.areaOfConcernSelectedIndex];
            var currentAreaOfConcernName = currentAreaOfConcern.name;
            if (Session.languageCode != LanguageCode.ZH) return new string[] { currentAreaOfConcernName.En };
            else return new string[] { currentAreaOfConcernName.Tc };
        }

        StudentQuestionRecord[] studentQuestionRecords;
        DateTime submissionTime;
        /// <summary>
        /// Works on the selected area: takes its submission time from questionnaireRatings, builds
        /// pathArgument, and loads question records with remarks through a collation for that area;
        /// the load status is returned as the preparation result.
        /// </summary>
        private ValueTuple<string, string> PrepareExportingData(ExportContext exportContext)
        {
            var currentAreaOfConcern = exportContext.areaOfConcerns[exportContext.areaOfConcernSelectedIndex];
            var currentAreaOfConcernId = currentAreaOfConcern.id;
            submissionTime = StudentRubricQuestionnaireModel.GetSubmissionTime(needsAssessmentResultContext.questionnaireRatings, currentAreaOfConcernId);
            exportContext.pathArgument = $"{currentAreaOfConcern.abbreviation}. {currentAreaOfConcern.name.En}";

            var questionnaireModelCollation = new StudentRubricModelCollation(studentId, currentAreaOfConcernId);
            studentQuestionRecords = questionnaireModelCollation.RetrieveQuestionnaireWithRemarks(out ValueTuple<string, string> status);
            return status;
        }

        private void ShowReportStatus(ValueTuple<string, string> status)
        {
            // F0 becomes E309 with its detail kept; any other status is passed through SuccessAs
            // with M308.
            if (status.Item1 == "F0") status = ("E309", status.Item2);
            else status = status.SuccessAs("M308");
            windowBaseContext.SetPopMessageOnDispatcher(status, null, true);
        }

        protected override void ReplaceLanguageForScreen()
        {
            base.ReplaceLanguageForScreen();

            // Only the left margin of the chart resource changes: 120 for Chinese, 156 otherwise.
            var isChinese = Session.languageCode == LanguageCode.ZH;
            (Content as Panel).Resources["chart"] = isChinese ? new Thickness(120, 0, 70, 0) : new Thickness(156, 0, 70, 0);
        }

        /// <summary>
        /// W311 is used both for the Back prompt and for the shutdown and logout codes.
        /// </summary>
        const string WARNING_CODE = "W311";
        private void UpdateWarningCodes()
        {
            // The null check is needed because the context is null when loading it failed.
            if (needsAssessmentResultContext?.isEditing ?? false)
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
        readonly StudentRubricModelCollation studentRubricModelCollation;
        readonly NeedsAssessmentResultContext needsAssessmentResultContext;
    }
}
