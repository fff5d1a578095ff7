/*
 * Code-behind for screen 52, which edits one programme evaluation held in a
 * ProgrammeEvaluationContext. The context comes from a ProgrammeEvaluationModelCollation, and both
 * are kept as fields shared by every handler. If loading fails, a pop message is shown and the
 * screen goes back to Screen51. Save and Submit both run Validate before calling the collation's
 * Save: Save passes false and locks the form, while Submit first asks for confirmation, then
 * passes true and sets the form to view-only. Export opens an ExportFile pop whose report data is
 * built from the same context.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Programme;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Programme;
using ECOPES.View.CommonControl;
using ECOPES.Wpf.AttachedProperties;
using System.Windows;

namespace ECOPES.View.V5ProgrammeEvaluation
{
	public partial class Screen52 : WindowBase
	{
		readonly ProgrammeEvaluationModelCollation programmeEvaluationModelCollation;
		readonly ProgrammeEvaluationContext programmeEvaluationContext;
		const string WARNING_CODE = "W508";
		/// <summary>
		/// Export_Click appends " (Chi).docx" or " (Eng).docx" to this base to get the two template
		/// paths.
		/// </summary>
		const string REPORT_PATH = @"\.\Asset\template\Overall Programme Evaluation";

		/// <summary>
		/// Starts a new evaluation for the given school year through Create. On failure the pop is
		/// only queued, so DataContext and InitializeComponent still run with whatever Create
		/// returned.
		/// </summary>
		public Screen52(short schoolYear) : base(52)
		{
			programmeEvaluationModelCollation = new(schoolYear);
			programmeEvaluationContext = programmeEvaluationModelCollation.Create(out var status);
			if (!status.IsSuccess())
			{
				windowBaseContext.SetPopMessage(status, NavigateBack);
			}
			DataContext = programmeEvaluationContext;
			InitializeComponent();
		}

		/// <summary>
		/// Loads an existing evaluation by id through Retrieve. Otherwise this constructor matches
		/// the one above.
		/// </summary>
		public Screen52(int id) : base(52)
		{
			programmeEvaluationModelCollation = new(id);
			programmeEvaluationContext = programmeEvaluationModelCollation.Retrieve(out var status);
			if (!status.IsSuccess())
			{
				windowBaseContext.SetPopMessage(status, NavigateBack);
			}
			DataContext = programmeEvaluationContext;
			InitializeComponent();
		}

		private void Back_Click(object sender, RoutedEventArgs e)
		{
			// Leaving while editing asks for W508 confirmation first, so unsaved changes are not
			// dropped silently.
			if (programmeEvaluationContext.isEditing)
			{
				windowBaseContext.SetPopMessage(WARNING_CODE, NavigateBack);
				return;
			}
			NavigateBack(null);
		}

		private void MeetingDate_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
		{
			// Resetting the error flag and pushing it back to the source re-runs validation, so a
			// corrected date clears its error mark.
			programmeEvaluationContext.meetingDateError = default;
			MeetingDate.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
		}

		/// <summary>
		/// The difficulty is removed and the pop reset only if the user confirms the W507 message.
		/// </summary>
		public void DeleteDifficulty(int temporaryId)
		{
			windowBaseContext.SetPopMessage("W507", _=>
			{
				programmeEvaluationContext.RemoveDifficulty(temporaryId);
				windowBaseContext.SetPop(null, false, 1.1, 1.1);
			});
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			if (!Validate())
			{
				return;
			}

			// A save passes false here, and SubmitPage passes true for a submit.
			var status = programmeEvaluationModelCollation.Save(programmeEvaluationContext, false);

			if (!status.IsSuccess())
			{
				// Access changes only after a successful save, so a failed save leaves the form
				// editable.
				windowBaseContext.status = status;
				return;
			}

			// After a successful save the form returns to read-only until edited again.
			programmeEvaluationContext.access = Record.Common.Access.LOCK;
			windowBaseContext.status = ("M511", null);
		}

		private void Submit_Click(object sender, RoutedEventArgs e)
		{
			if (!Validate())
			{
				return;
			}
			// Validation runs before the W509 prompt, so only a valid form is offered for
			// submission. SubmitPage does the save once the user confirms.
			windowBaseContext.SetPopMessage("W509", SubmitPage);
		}

		private void Export_Click(object sender, RoutedEventArgs e)
		{
			// The default filter index is 1 for Chinese and 2 for any other language. This follows
			// the Chinese-then-English order of both filterKeys and templatePaths.
			ExportContext exportContext = new()
			{
				titleKey = "S52-1-filenameOverallEvaluation",
				fileNameKey = "S52-1-filenameOverallEvaluation",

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

		private void NavigateBack(object _ = null)
		{
			// The ignored parameter lets this method serve as a pop-message callback and also be
			// called directly.
			Navigate(new Screen51());
		}

		private void SubmitPage(object _)
		{
			var status = programmeEvaluationModelCollation.Save(programmeEvaluationContext, true);

			if (!status.IsSuccess())
			{
				windowBaseContext.status = status;
				return;
			}

			windowBaseContext.SetPopMessage(("M510", null), NavigateBack);
			// The access change runs after the pop is queued. The screen becomes view-only while
			// the success message shows.
			programmeEvaluationContext.access = Record.Common.Access.VIEW;
		}

		/// <summary>
		/// Returns true only when no listed binding has a validation error after its source is
		/// pushed. MeetingDate is the only entry, so it is always the scroll target.
		/// </summary>
		private bool Validate()
		{
			var bindingExpressionArray = new System.Windows.Data.BindingExpression[]
			{
				MeetingDate.GetBindingExpression(Placeholder.ErrorFlagProperty),
			};

			bool noErrorPresent = true;
			foreach (var bindingExpression in bindingExpressionArray)
			{
				//	Prompt all invalid fields
				bindingExpression.UpdateSource();
				// Every expression is updated before the result is used, so all invalid fields are
				// marked, not just the first.
				noErrorPresent &= !bindingExpression.HasValidationError;
			}

			//	Scroll to the first invalid field
			if (!noErrorPresent)
			{
				MeetingDate.BringIntoView();
			}

			return noErrorPresent;
		}

		/// <summary>
		/// Code "F0" becomes error E504 and keeps its message. Any other status goes through
		/// SuccessAs with M503 before it is shown.
		/// </summary>
		private void ShowReportStatus((string code, string message) status)
		{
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
