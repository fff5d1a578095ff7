/*
 * Lists programme evaluation summaries, opens Screen52 to create or view one, exports a chosen
 * evaluation as a Chinese or English Word report, and deletes an evaluation after confirmation.
 * The summary record is loaded once in the constructor and bound as DataContext, and successful
 * deletes update it in place. Row buttons for view, download and delete get their id through
 * GetParameter.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Programme;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Abstract;
using ECOPES.Record.Programme;
using ECOPES.View.CommonControl;
using ECOPES.View.V1LoginAndRegistration;
using ECOPES.Wpf.AttachedProperties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.V5ProgrammeEvaluation
{
	/// <summary>
	/// List of all programme evaluations.
	/// </summary>
	public partial class Screen51 : WindowBase
	{
		readonly ProgrammeEvaluationSummaryRecord programmeEvaluationSummaryRecord;
		const string REPORT_PATH = @"\.\Asset\template\Overall Programme Evaluation";

		public Screen51() : base(51)
		{
			programmeEvaluationSummaryRecord = ProgrammeEvaluationModelCollation.RetrieveSummary(out var status);
			// On failure the pop-up's callback returns to Screen15, and DataContext is still set
			// to whatever RetrieveSummary returned.
			if (!status.IsSuccess())
			{
				windowBaseContext.SetPopMessage(status, NavigateBack);
			}
			DataContext = programmeEvaluationSummaryRecord;
			InitializeComponent();
		}

		private void Back_Click(object sender, RoutedEventArgs e)
		{
			NavigateBack(null);
		}

		private void Create_Click(object sender, RoutedEventArgs e)
		{
			// Create buttons carry a school year directly as their CommandParameter, which is
			// unboxed as int and passed on as short.
			int schoolYear = (int)(sender as Button).CommandParameter;
			Navigate(new Screen52((short)schoolYear));
		}

		private void View_Click(object sender, RoutedEventArgs e)
		{
			int id = GetParameter(sender);
			Navigate(new Screen52(id));
		}

		private void Download_Click(object sender, RoutedEventArgs e)
		{
			int id = GetParameter(sender);

			ProgrammeEvaluationModelCollation modelCollation = new(id);
			// The full evaluation is loaded before the export pop-up opens; if that fails, only
			// the status is shown and no export starts.
			var programmeEvaluationContext = modelCollation.Retrieve(out var status);

			if (!status.IsSuccess())
			{
				windowBaseContext.status = status;
				return;
			}
			
			// generateData ignores its argument, so both language choices transform the same
			// evaluation and differ only in their template.
			ExportContext exportContext = new()
			{
				titleKey = "S51-1-filenameOverallEvaluation",
				fileNameKey = "S51-1-filenameOverallEvaluation",

				filterKeys = new string[]
				{
					"S00-chineseVersion",
					"S00-englishVersion",
				},
				defaultFilterIndex = new(() => Session.languageCode switch
				{
					LanguageCode.ZH => 1,
					_ => 2
				}),
				templatePaths = new string[]
				{
					REPORT_PATH + " (Chi).docx",
					REPORT_PATH + " (Eng).docx",
				},

				cancelCommand = windowBaseContext.DISMISS,
				generateData = _ => ProgrammeEvaluationModelCollation.TransformAsReport(programmeEvaluationContext),
				dataType = typeof(ProgrammeEvaluationReportRecord),
				finalAction = ShowReportStatus,
			};
			windowBaseContext.SetPop(new ExportFile(exportContext));
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			windowBaseContext.SetPopMessage("W501", _=>
			{
				// The id is read inside the confirmation callback from the captured sender.
				int id = GetParameter(sender);

				var status = new ProgrammeEvaluationModelCollation(id).Delete();
				if (!status.IsSuccess())
				{
					windowBaseContext.status = status;
					return;
				}

				// The row is removed from the in-memory summary only after the delete succeeds, so
				// the list stays in step without a reload.
				programmeEvaluationSummaryRecord.Remove(id);

				windowBaseContext.status = ("M502", null);
			});
		}

		private void NavigateBack(object _ = null)
		{
			Navigate(new Screen15());
		}

		private int GetParameter(object sender)
		{
			// A button that does not sit directly in a Panel fails the cast with
			// InvalidCastException, as does a parameter that is not an int.
			return (int)Common.GetCommandParameter((Panel)((Button)sender).Parent);
		}

		private void ShowReportStatus((string code, string message) status)
		{
			// F0 becomes E504 and keeps its message; everything else goes through SuccessAs with
			// M503.
			if (status.code == "F0")
			{
				status = ("E504", status.message);
			}
			else
			{
				status = status.SuccessAs("M503");
			}
			windowBaseContext.SetPopMessageOnDispatcher(status, null, true);
		}
	}
}
