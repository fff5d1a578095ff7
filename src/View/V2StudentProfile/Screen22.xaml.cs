/*
 * Shows one student's profile overview and routes from it to rubric, planning and coaching-session
 * screens. It also offers a goal-setting export and pop-up chart and profile views. The overview
 * loaded in the constructor is the DataContext and feeds the chart and the profile export, and the
 * student id is passed to every screen opened. Session buttons ask the model for the next session
 * of a given type and open the screen that matches the session returned.
 */
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Abstract;
using ECOPES.Record.Coaching;
using ECOPES.View.CommonControl;
using ECOPES.View.Parts;
using ECOPES.View.V1LoginAndRegistration;
using ECOPES.View.V3Rubric;
using ECOPES.View.V4Coaching;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.V2StudentProfile {
	public partial class Screen22 : WindowBase {
		private readonly int studentId;
		private readonly StudentProfileRecord studentProfileRecord;

		/// <summary>
		/// Template path prefix; the export appends " (Chi).docx" or " (Eng).docx".
		/// </summary>
		private const string REPORT_PATH_GOAL = "\\.\\Asset\\template\\Goal Setting Record";

		public Screen22(int studentId) : base(22) {
			this.studentId = studentId;
			studentProfileRecord = StudentProfileModelCollection.RetrieveOverview(studentId, out var status);

			// A failed load still binds the returned record, and the popup's action returns to
			// Screen15.
			if (!status.IsSuccess()) {
				windowBaseContext.SetPopMessage(status, NavigateBack, false);
			}

			DataContext = studentProfileRecord;

			InitializeComponent();
		}

		private void NeedsAssessmentRubric_Click(object sender, RoutedEventArgs e) {
			var areaOfConcernId = (int)(sender as Button).CommandParameter;
			Navigate(new Screen31(studentId, areaOfConcernId));
		}

		private void Navigate_Click(object sender, RoutedEventArgs e) {
			var selector = (sender as Button).CommandParameter;

			// "42" and any unmatched selector pass null as the type; "43" asks for INTERIM and
			// "44" for FINAL.
			var sessionType = selector switch {
				"42" => null,
				"43" => SessionType.INTERIM,
				"44" => SessionType.FINAL,

				_ => (SessionType?)null
			};

			// "32" and "41" open their screens directly and skip the session lookup.
			if (selector is string screenId) {
				switch (screenId) {
					case "32": Navigate(new Screen32(studentId)); return;
					case "41": Navigate(new Screen41(studentId)); return;
				};
			};

			var record = CoachingSessionModelCollation.GetNextSessionByType(studentId, sessionType, out var status);

			// A missing session reports E206, E207 or E208 according to the requested type: null,
			// INTERIM, or anything else.
			if (record == null) {
				windowBaseContext.status = status.ErrorAs(sessionType switch {
					null => "E206",
					SessionType.INTERIM => "E207",
					_ => "E208"
				});
				return;
			}

			var sessionId = record.sessionId;

			// The screen follows the returned record's type, not the button pressed. For example,
			// a null request that comes back as INTERIM opens Screen43.
			switch (record.sessionType) {
				case SessionType.REGULAR: Navigate(new Screen42(studentId, sessionId)); return;
				case SessionType.INTERIM: Navigate(new Screen43(studentId, sessionId)); return;
				case SessionType.FINAL: Navigate(new Screen44(studentId, sessionId)); return;
			};
		}

		private void ExportGoalSettingDiagram_Click(object sender, RoutedEventArgs e) {
			var record = new CoachingPlanningModelCollation(studentId)
				.Retrieve(out var status);

			if (!status.IsSuccess()) {
				windowBaseContext.status = status;
				return;
			}

			// defaultFilterIndex is evaluated from the session language: ZH gives 1 and other
			// languages give 2, in the order of filterKeys and templatePaths, which both list
			// Chinese first. generateData passes the index it receives, with the planning record,
			// to CoachingGoalSettingModel.Transform.
			var exportContext = new ExportContext {
				// File Saving
				titleKey = "S22-1-filenameGoalSetting",
				fileNameKey = "S22-1-filenameGoalSetting",

				// Select Template
				filterKeys = ["S00-chineseVersion", "S00-englishVersion"],
				defaultFilterIndex = new(() => Session.languageCode == LanguageCode.ZH ? 1 : 2),
				templatePaths = [
					REPORT_PATH_GOAL + " (Chi).docx",
					REPORT_PATH_GOAL + " (Eng).docx",
				],

				// Data Generated
				cancelCommand = windowBaseContext.DISMISS,
				generateData = i => CoachingGoalSettingModel.Transform(i, record!),

				// Export
				dataType = typeof(GoalDiagramRecord),
				finalAction = ShowReportStatus
			};

			windowBaseContext.SetPop(new ExportFile(exportContext), false, 3, 3);
		}

		private void ViewAttainmentChart_Click(object sender, RoutedEventArgs e) {
			var bothGoalContext = new BothGoalContext {
				bigGoalContext = studentProfileRecord.bigGoal,
				smallGoals = new(studentProfileRecord.smallGoals)
			};

			var chart = new GoalAttainmentChart(2, bothGoalContext);
			windowBaseContext.SetPop(chart, false, 7, 6);
		}

		private void Export_Click(object sender, RoutedEventArgs e) {
			var profile = new StudentProfileExport(studentProfileRecord, windowBaseContext);
			windowBaseContext.SetPop(profile, false, 2, 3);
		}

		private void Back_Click(object sender, RoutedEventArgs e) {
			Navigate(new Screen15());
		}

		/// <summary>
		/// Takes and ignores one argument so it can serve as the action of the constructor's popup.
		/// </summary>
		private void NavigateBack(object? _ = null) {
			Navigate(new Screen15());
		}

		private void ShowReportStatus((string, string) status) {
			// "F0" becomes error E210 with its detail kept; every other result goes through
			// SuccessAs with M209.
			status = status.Item1 == "F0" ? ("E210", status.Item2) : status.SuccessAs("M209");
			windowBaseContext.SetPopMessageOnDispatcher(status, null, true);
		}
	}
}
