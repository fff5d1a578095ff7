/*
 * A student profile panel whose buttons export that student's data: one questionnaire's answers to
 * a spreadsheet, and three reports built from .docx templates. Each handler first retrieves data
 * through a model collation and, on failure, shows the status on the parent window and stops.
 * Otherwise it fills an ExportContext and opens ExportFile as a pop-up. The filter keys list
 * Chinese before English, so the filter index passed to every transform is 1 for Chinese and 2 for
 * English. Every export reports back through ShowReportStatus.
 */
using ECOPES.Engine.ExcelExporting;
using ECOPES.Engine.WordReporting;
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Model.Rubric;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Record.Rubric;
using ECOPES.View.CommonControl;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.Parts
{
    /// <summary>
    /// StudentProfileExport.xaml 的互動邏輯
    /// </summary>
    public partial class StudentProfileExport : UserControl
    {
        /// <summary>
        /// The parent window's context is used for statuses, pop-ups and the dismiss command.
        /// </summary>
        public WindowBaseContext parentWindowBaseContext { get; }

        private readonly int studentId;
        private readonly StudentProfileRecord studentProfileRecord;

        /// <summary>
        /// The {0} placeholder stays in this path; DownloadData_Click sets pathArgument, built from
        /// the questionnaire abbreviation and English name, alongside it.
        /// </summary>
        private const string EXPORT_TEMPLATE_PATH = @"\.\Asset\template\{0}";

        /// <summary>
        /// These are base names; each use appends " (Chi).docx" or " (Eng).docx" in filter order.
        /// </summary>
        private const string REPORT_PATH_RESULT = @"\.\Asset\template\Needs Assessment Result";
        private const string REPORT_PATH_GOAL = @"\.\Asset\template\Goal Setting Record";
        private const string REPORT_PATH_FINAL = @"\.\Asset\template\Final Evaluation";

        /// <summary>
        /// This is a property, so every read builds a new context and the handlers can change their
        /// copy without affecting one another. The default filter is 1 (Chinese) when the session
        /// language is ZH, otherwise 2 (English).
        /// </summary>
        private ExportContext EmptyExportContext => new ExportContext
        {
            filterKeys = new[] { "S00-chineseVersion", "S00-englishVersion" },
            defaultFilterIndex = new(() => (Session.languageCode == LanguageCode.ZH) ? 1 : 2),
            cancelCommand = parentWindowBaseContext.DISMISS,
            finalAction = ShowReportStatus,
        };

        public StudentProfileExport(StudentProfileRecord studentProfileRecord, WindowBaseContext parentWindowBaseContext)
        {
            studentId = studentProfileRecord.studentBrief.id;
            DataContext = this.studentProfileRecord = studentProfileRecord;
            this.parentWindowBaseContext = parentWindowBaseContext;
            InitializeComponent();
            // Setting Resources to null after loading discards the control's own dictionary, so
            // resource lookups fall through to enclosing elements and the application.
            Resources = null;
        }

        private void DownloadData_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's CommandParameter carries the questionnaire row it belongs to.
            var questionnaire = (StudentRubricQuestionnaireRecord)((Button)sender).CommandParameter;
            int areaOfConcernId = questionnaire.areaOfConcernId;

            var studentQuestionRecords = new StudentRubricModelCollation(studentId, areaOfConcernId)
                .RetrieveQuestionnaireWithRemarks(out var status);
            if (!status.IsSuccess())
            {
                parentWindowBaseContext.status = status;
                return;
            }

            var submissionTime = (DateTime)questionnaire.submissionTime;
            // No dataType is set here. This export supplies generateGridData, and
            // argumentGenerator fills the title and file name with the questionnaire name in the
            // current language.
            var exportPage = new ExportFile(new()
            {
                titleKey = "S22-1-filenameQuestionnaire",
                fileNameKey = "S22-1-filenameQuestionnaire",
                argumentGenerator = _ => new[] { (Session.languageCode == LanguageCode.ZH) ? questionnaire.name.Tc : questionnaire.name.En },
                filterKeys = new[] { "S00-chineseVersion", "S00-englishVersion" },
                defaultFilterIndex = new(() => (Session.languageCode == LanguageCode.ZH) ? 1 : 2),
                templatePaths = new[]
                {
                    EXPORT_TEMPLATE_PATH + " (Chi).xlsx",
                    EXPORT_TEMPLATE_PATH + " (Eng).xlsx"
                },
                pathArgument = $"{questionnaire.abbreviation}. {questionnaire.name.En}",
                cancelCommand = parentWindowBaseContext.DISMISS,
                generateGridData = i => StudentRubricQuestionModel.Transform(
                    i, studentQuestionRecords, studentProfileRecord.studentBrief,
                    submissionTime, "---;---"),
                finalAction = ShowReportStatus
            });
            parentWindowBaseContext.SetPop(exportPage, false, 3d, 3d);
        }

        private void ExportNeedsAssessmentResult_Click(object sender, RoutedEventArgs e)
        {
            // If retrieval fails, the status is shown on the parent window and no export dialog
            // opens; the same holds in the other handlers.
            var needsAssessmentResultContext = new StudentRubricModelCollation(studentId, 0)
                .RetrieveResult(out var status);
            if (!status.IsSuccess())
            {
                parentWindowBaseContext.status = status;
                return;
            }

            var exportContext = EmptyExportContext;
            exportContext.titleKey = "S22-1-filenameNeedsAssessment";
            exportContext.fileNameKey = "S22-1-filenameNeedsAssessment";
            exportContext.templatePaths = new[]
            {
                REPORT_PATH_RESULT + " (Chi).docx",
                REPORT_PATH_RESULT + " (Eng).docx"
            };
            exportContext.generateData = i => StudentRubricQuestionnaireModel.Transform(needsAssessmentResultContext, i);
            // dataType selects the GenerateReport branch that casts the records, so it has to
            // match what the transform returns or the cast fails with an "F0" status.
            exportContext.dataType = typeof(StudentAverageRatingRecord);

            var exportPage = new ExportFile(exportContext);
            parentWindowBaseContext.SetPop(exportPage, false, 3d, 3d);
        }

        private void ExportGoalSettingDiagram_Click(object sender, RoutedEventArgs e)
        {
            var goalSettingAndPlanningRecord = new CoachingPlanningModelCollation(studentId)
                .Retrieve(out var status);
            if (!status.IsSuccess())
            {
                parentWindowBaseContext.status = status;
                return;
            }

            var exportContext = EmptyExportContext;
            exportContext.titleKey = "S22-1-filenameGoalSetting";
            exportContext.fileNameKey = "S22-1-filenameGoalSetting";
            exportContext.templatePaths = new[]
            {
                REPORT_PATH_GOAL + " (Chi).docx",
                REPORT_PATH_GOAL + " (Eng).docx"
            };
            exportContext.generateData = i => CoachingGoalSettingModel.Transform(i, goalSettingAndPlanningRecord);
            // This makes GenerateReport cast the transform's output to GoalDiagramRecord.
            exportContext.dataType = typeof(GoalDiagramRecord);

            var exportPage = new ExportFile(exportContext);
            parentWindowBaseContext.SetPop(exportPage, false, 3d, 3d);
        }

        private void ExportFinalEvaluation_Click(object sender, RoutedEventArgs e)
        {
            var coachingSessionContext = new CoachingSessionModelCollation(studentId)
                .Retrieve(studentProfileRecord.finalEvaluationSessionId, out var status);
            if (!status.IsSuccess())
            {
                parentWindowBaseContext.status = status;
                return;
            }

            // The chart title is resolved here on the UI thread, in the current language, because
            // the lambda below runs later inside ExportFile's background task.
            var chartTitle = FindResource("S22-1-exportChartTitle").ToString();
            var exportContext = EmptyExportContext;
            exportContext.titleKey = "S22-1-filenameFinal";
            exportContext.fileNameKey = "S22-1-filenameFinal";
            exportContext.templatePaths = new[]
            {
                REPORT_PATH_FINAL + " (Chi).docx",
                REPORT_PATH_FINAL + " (Eng).docx"
            };
            exportContext.generateData = i => CoachingEvaluationModel.Transform(coachingSessionContext, chartTitle, i);
            exportContext.dataType = typeof(EvaluationSessionRecord);

            var exportPage = new ExportFile(exportContext);
            parentWindowBaseContext.SetPop(exportPage, false, 3d, 3d);
        }

        /// <summary>
        /// This runs on ExportFile's background thread, hence SetPopMessageOnDispatcher. "F0"
        /// becomes "E210" with the stack trace kept, and any other status goes through SuccessAs
        /// with "M209".
        /// </summary>
        private void ShowReportStatus((string, string) status)
        {
            status = status.Item1 switch
            {
                "F0" => ("E210", status.Item2),
                _ => status.SuccessAs("M209"),
            };
            parentWindowBaseContext.SetPopMessageOnDispatcher(status, null, true);
        }
    }
}
