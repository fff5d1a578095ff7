/*
 * A pop-up control that exports data to a file. It validates the password, asks where to save
 * through a SaveFileDialog, then builds the file on a background task and passes the resulting
 * status tuple to exportContext.finalAction. The ExportContext is both the binding source and the
 * shared state: the click handler writes filterIndex and saveLocation into it before the task
 * starts, and the task reads them back along with the data generators. A template path ending in
 * .docx goes through the reporting engine with typed records, and any other template goes through
 * the spreadsheet engine with a grid of cells.
 */
using ECOPES.Engine.ExcelExporting;
using ECOPES.Engine.WordReporting;
using ECOPES.Model.Extension;
using ECOPES.Model.Utility;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Record.Programme;
using ECOPES.Record.Rubric;
using ECOPES.Wpf;
using ECOPES.Wpf.AttachedProperties;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.CommonControl
{
    public partial class ExportFile : UserControl
    {
        private readonly ExportContext exportContext;

        public ExportFile(ExportContext exportContext)
        {
            // The context is also the DataContext, so the XAML binds to the same object that
            // passwordError and progress are written into.
            DataContext = this.exportContext = exportContext;
            InitializeComponent();
        }

        private void Password_LostFocus(object sender, RoutedEventArgs e)
        {
            // Checking on focus loss shows the error flag early; Export_Click checks again because
            // the box may never lose focus.
            VerifyPassword();
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            if (!VerifyPassword()) return;

            // fileExtension is stored without its dot, so "xlsx" becomes ".xlsx".
            string extension = "." + exportContext.fileExtension;

            string title = FindResource(exportContext.titleKey).ToString();
            string defaultFileName = $"{FindResource(exportContext.fileNameKey)}{extension}";
            // There is one filter entry per key, joined with "|". FilterIndex is 1-based, so with
            // two keys index 1 selects the first key and index 2 the second.
            string[] filterLabel = exportContext.filterKeys.Select(k => $"{FindResource(k)} (*.pdf)|*.*").ToArray();
            // argumentGenerator is optional. When it is null, the title and file name are used as
            // found; otherwise string.Format fills their placeholders.
            string[] arguments = exportContext.argumentGenerator?.Invoke(exportContext);

            var saveFileDialog = new SaveFileDialog()
            {
                Title = (arguments is not null) ? string.Format(title, arguments) : title,
                FileName = (arguments is not null) ? string.Format(defaultFileName, arguments) : defaultFileName,
                Filter = string.Join("|", filterLabel),
                FilterIndex = exportContext.defaultFilterIndex.Value,
            };

            // A cancelled or closed dialog returns false and ends the export without writing
            // anything.
            if (saveFileDialog.ShowDialog() != true) return;

            // The filter the user ends on becomes filterIndex, and the generators below receive it
            // to choose the data.
            exportContext.filterIndex = saveFileDialog.FilterIndex;
            bool isWordReporting = exportContext.templatePath.EndsWith(".docx", StringComparison.OrdinalIgnoreCase);
            bool hasSetExtension = saveFileDialog.FileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase);
            // The extension is appended only when it is missing, compared without case: "Report"
            // becomes "Report.xlsx", while "Report.XLSX" is kept as typed.
            exportContext.saveLocation = hasSetExtension ? saveFileDialog.FileName : saveFileDialog.FileName + extension;

            // The export runs in the background and is not awaited. finalAction gets a status,
            // failures included, unless preparing or building the grid data throws. The password
            // box is read here, on the UI thread.
            string password = Password.Password;
            _ = Task.Run(() =>
            {
                // finalAction runs on this pool thread, so a handler that updates the UI must
                // marshal to the dispatcher.
                var status = isWordReporting ? GenerateReport(password) : GenerateExporting(password);
                exportContext.finalAction(status);
            });
        }

        /// <summary>
        /// Reads the box into a byte array, validates it, and zeroes the array in finally so the
        /// bytes do not outlive the check. It stores the result in the context, pushes it through
        /// the ErrorFlag binding, and returns true only for None.
        /// </summary>
        private bool VerifyPassword()
        {
            byte[] password = null;
            ValidationHelper.PasswordError passwordError;
            try
            {
                PasswordBoxUtility.Read(Password, out password);
                passwordError = ValidationHelper.VerifyPassword(password);
            }
            finally
            {
                Array.Clear(password, 0, password.Length);
            }
            exportContext.passwordError = (int)passwordError;
            Password.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();

            return passwordError == ValidationHelper.PasswordError.None;
        }

        /// <summary>
        /// The result is the engine's status, or ("F0", stack trace) when anything throws,
        /// including the InvalidOperationException raised for an unknown dataType.
        /// </summary>
        private (string, string) GenerateReport(string password)
        {
            try
            {
                using var reportingObj = new Reporting();
                // Engine progress is copied into the context so the bound view can show it.
                reportingObj.progressNode.ProgressChanged += (_, progress) =>
                    exportContext.progress = progress;

                reportingObj.Initialize(AppContext.BaseDirectory + exportContext.templatePath);
                // Any code other than "M0" after loading the template returns that status before
                // any data is generated.
                if (reportingObj.status.Item1 != "M0") return reportingObj.status;

                Type dataType = exportContext.dataType;
                // SupplyData may return null; nothing is saved in that case, and
                // reportingObj.status is still returned.
                Reporting exportObj = null;
                if (dataType == typeof(StudentAverageRatingRecord))
                {
                    var recordArray = exportContext.generateData(exportContext.filterIndex)
                        .Cast<StudentAverageRatingRecord>().ToArray();
                    exportObj = reportingObj.SupplyData(recordArray);
                }
                else if (dataType == typeof(GoalDiagramRecord))
                {
                    var recordArray = exportContext.generateData(exportContext.filterIndex)
                        .Cast<GoalDiagramRecord>().ToArray();
                    exportObj = reportingObj.SupplyData(recordArray);
                }
                else if (dataType == typeof(EvaluationSessionRecord))
                {
                    var recordArray = exportContext.generateData(exportContext.filterIndex)
                        .Cast<EvaluationSessionRecord>().ToArray();
                    exportObj = reportingObj.SupplyData(recordArray);
                }
                else if (dataType == typeof(StudentListRecord))
                {
                    // Student lists use the selected school year instead of the filter index.
                    int schoolYear = exportContext.schoolYears[exportContext.schoolYearSelectedIndex];
                    var recordArray = exportContext.generateData(schoolYear)
                        .Cast<StudentListRecord>().ToArray();
                    exportObj = reportingObj.SupplyData(recordArray);
                }
                else if (dataType == typeof(ProgrammeEvaluationReportRecord))
                {
                    const int ARBITRARY_INDEX_IS_NOT_USED = 0;
                    var recordArray = exportContext.generateData(ARBITRARY_INDEX_IS_NOT_USED)
                        .Cast<ProgrammeEvaluationReportRecord>().ToArray();
                    exportObj = reportingObj.SupplyData(recordArray);
                }
                else
                {
                    throw new InvalidOperationException("Invalid data type for Generate Report!");
                }
                exportObj?.SaveAs(exportContext.saveLocation, password);

                return reportingObj.status;
            }
            catch (Exception ex)
            {
                return ("F0", ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the optional preparation, builds the cell grid for the chosen filter index, then
        /// loads, fills and saves the spreadsheet template with the password.
        /// </summary>
        private (string, string) GenerateExporting(string password)
        {
            // With no preparation step set, the preparation counts as successful.
            var preparationStatus = exportContext.preparation?.Invoke(exportContext) ??
                StatusExtension.SUCCESS;
            // A failed preparation is returned unchanged, before any grid data is built.
            if (!preparationStatus.IsSuccess()) return preparationStatus;

            object[,] gridData = exportContext.generateGridData(exportContext.filterIndex);
            try
            {
                using var exportingObj = new Exporting();
                // If any step in the chain yields null, the chain stops and exportingObj.status is
                // returned instead.
                return exportingObj.Initialize(AppContext.BaseDirectory + exportContext.templatePath)?
                    .SupplyData(gridData)?
                    .SaveAs(exportContext.saveLocation, password)
                    ?? exportingObj.status;
            }
            catch (Exception ex)
            {
                return ("F0", ex.StackTrace);
            }
        }
    }
}
