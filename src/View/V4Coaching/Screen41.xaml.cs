/*
 * Drives a goal-setting and planning page for one student: the constructor loads the record
 * through a CoachingPlanningModelCollation and binds it as DataContext, and the click handlers
 * save, submit, unlock, export or leave. The record's bothGoalContext and coachingTimelineContext
 * hold the state shared by the handlers, and their access values are set to LOCK by saving and
 * back to EDIT by Edit_Click. Save and Submit both run Validate first, which makes the bound
 * fields push their values and collects validation errors. UpdateWarningCodes runs after loading,
 * saving and editing, so the shutdown and logout prompts follow the timeline's isEditing flag.
 */
using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Abstract;
using ECOPES.Record.Coaching;
using ECOPES.View.CommonControl;
using ECOPES.View.Parts;
using ECOPES.View.V2StudentProfile;
using ECOPES.Wpf.AttachedProperties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ECOPES.View.V4Coaching
{
	public partial class Screen41 : WindowBase
	{
		readonly int studentId;
		readonly CoachingPlanningModelCollation coachingPlanningModelCollation;
		readonly GoalSettingAndPlanningRecord goalSettingAndPlanningRecord;
		/// <summary>
		/// Shown when leaving during an edit; UpdateWarningCodes also puts the same code on the
		/// shutdown and logout prompts.
		/// </summary>
		const string WARNING_CODE = "W467";
		/// <summary>
		/// Base template path without a suffix; ExportDiagram_Click appends " (Chi).docx" or "
		/// (Eng).docx".
		/// </summary>
		const string REPORT_PATH = @"\.\Asset\template\Goal Setting Record";

		public Screen41(int studentId) : base(41)
		{
			this.studentId = studentId;
			coachingPlanningModelCollation = new(studentId);
			goalSettingAndPlanningRecord = coachingPlanningModelCollation.Retrieve(out var status);
			// When retrieval fails, an empty record is bound instead so the bindings still have a
			// source, and the pop-up is given NavigateBack as its callback.
			if(!status.IsSuccess())
			{
				goalSettingAndPlanningRecord = new();
				windowBaseContext.SetPopMessage(status, NavigateBack);
			}
			// DataContext is set before InitializeComponent, so the bindings created there find
			// the loaded record already in place.
			DataContext = goalSettingAndPlanningRecord;
			UpdateWarningCodes();
			InitializeComponent();
		}

		private void Back_Click(object sender, RoutedEventArgs e)
		{
			// Leaving during a timeline edit asks for confirmation with W467, and NavigateBack
			// then runs only through the pop-up's callback.
			if (goalSettingAndPlanningRecord.coachingTimelineContext.isEditing)
			{
				windowBaseContext.SetPopMessage(WARNING_CODE, NavigateBack);
				return;
			}
			NavigateBack(null);
		}

		private void AddSmallGoal_Click(object sender, RoutedEventArgs e)
		{
			// AddSmallGoal returns false when no goal was added, and the screen then shows E406.
			if(!goalSettingAndPlanningRecord.bothGoalContext.AddSmallGoal(null))
			{
				windowBaseContext.status = ("E406", null);
				return;
			}
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			// Calling Save on an already submitted record throws rather than saving it; submitted
			// records go through Submit_Click, which calls Update.
			if (goalSettingAndPlanningRecord.coachingTimelineContext.submissionTime.HasValue)
			{
				throw new System.InvalidOperationException("The page cannot be further saved after submitted.");
			}

			// Full validation runs here (partially is false), so every field and each small goal
			// must pass.
			if (!Validate(false))
			{
				return;
			}


			var status = coachingPlanningModelCollation.Save(goalSettingAndPlanningRecord, false);
			
			if(!status.IsSuccess())
			{
				windowBaseContext.status = status;
				return;
			}

			// After a successful save, both contexts are locked until Edit_Click returns them to
			// EDIT.
			goalSettingAndPlanningRecord.bothGoalContext.access = Record.Common.Access.LOCK;
			goalSettingAndPlanningRecord.coachingTimelineContext.access = Record.Common.Access.LOCK;
			windowBaseContext.status = ("M417", null);
			UpdateWarningCodes();
		}

		private void Submit_Click(object sender, RoutedEventArgs e)
		{
			// A record without a submission time is still a draft: it gets full validation, W418,
			// and a Save with true as its second argument. An already submitted record gets
			// partial validation, W419 and Update.
			bool isDraft = !goalSettingAndPlanningRecord.coachingTimelineContext.submissionTime.HasValue;

			if (!Validate(!isDraft)) 
			{
				return;
			}

			// The save or update runs only inside the confirmation callback. Its result, mapped to
			// M420 on success, is shown with NavigateBack as the follow-up.
			windowBaseContext.SetPopMessage(isDraft ? "W418" : "W419", _ =>
			{
				var status = ("", "");

				if (isDraft)
				{
					status = coachingPlanningModelCollation.Save(goalSettingAndPlanningRecord, true);
				}
				else
				{
					status = coachingPlanningModelCollation.Update(goalSettingAndPlanningRecord);
				}

				windowBaseContext.SetPopMessage(status.SuccessAs("M420"), NavigateBack);
			});
		}

		private bool Validate(bool partially = false)
		{
			// Order matters: the nine fixed entries take indices 0 to 8 and small-goal entries
			// start at 9, which the RemoveRange calls below depend on. The capacity of 30 is only
			// an initial size.
			var bindingExpressionArray = new List<BindingExpression>(30)
			{
				AreaOfConcern.GetBindingExpression(Selector.SelectedIndexProperty),

				BigGoalAndExecutiveSkillsControl.BigGoal.GetBindingExpression(TextBox.TextProperty),
				BigGoalAndExecutiveSkillsControl.ExecutiveSkillsContainer.GetBindingExpression(Placeholder.ErrorFlagProperty),

				RewardPlan.GetBindingExpression(TextBox.TextProperty),

				TimelineArrangementControl.EstimatedNumberOfSessions.GetBindingExpression(TextBox.TextProperty),
				TimelineArrangementControl.ConfirmArrangement.GetBindingExpression(Placeholder.ErrorFlagProperty),
				TimelineArrangementControl.TimelinePanels.GetBindingExpression(Placeholder.ErrorFlagProperty),
				TimelineArrangementControl.ActualNumberOfSessions.GetBindingExpression(Placeholder.ErrorFlagProperty),

				Remark.GetBindingExpression(TextBox.TextProperty),
			};

			var smallGoalCount = goalSettingAndPlanningRecord.bothGoalContext.smallGoals.Count;

			var dataTemplate = SmallGoalInfoCollection.ItemTemplate;
			// Each small goal adds two entries, its text and its start date, found by name in the
			// item template of its generated container.
			for (int i = 0; i < smallGoalCount; i++)
			{
				var containerPresenter = (ContentPresenter)SmallGoalInfoCollection.ItemContainerGenerator.ContainerFromIndex(i);
				var smallGoalInfo = (SmallGoalInfo)dataTemplate.FindName("SmallGoalInfoControl", containerPresenter);

				bindingExpressionArray.Add(smallGoalInfo.SmallGoal.GetBindingExpression(TextBox.TextProperty));
				bindingExpressionArray.Add(smallGoalInfo.StartDate.GetBindingExpression(DatePicker.SelectedDateProperty));
			}

			// Partial validation keeps only ConfirmArrangement, TimelinePanels,
			// ActualNumberOfSessions and Remark. The small-goal range is removed first so that
			// index 9 is still correct; with 3 small goals the list has 15 entries, removing 6
			// leaves 9, and removing indices 0 to 4 then leaves 4.
			if (partially)
			{
				bindingExpressionArray.RemoveRange(9, smallGoalCount * 2);
				bindingExpressionArray.RemoveRange(0, 5);
			}

			bool noErrorPresent = true;
			FrameworkElement firstErrorUI = null;

			// Every expression is updated even after an error is found, so each invalid field gets
			// marked, and the first failing target in list order is remembered.
			foreach (var bindingExpression in bindingExpressionArray)
			{
				//	Prompt all invalid fields
				bindingExpression.UpdateSource();
				noErrorPresent &= !bindingExpression.HasValidationError;

				if (firstErrorUI is null && bindingExpression.HasValidationError)
				{
					firstErrorUI = bindingExpression.Target as FrameworkElement;
				}
			}

			//	Scroll to the first invalid field
			firstErrorUI?.BringIntoView();
			
			//	At least one small goal is required
			if (smallGoalCount < 1)
			{
				// This check also runs in partial mode, and E407 is set in addition to any field
				// errors.
				noErrorPresent = false;
				windowBaseContext.status = ("E407", null);
			}

			return noErrorPresent;
		}

		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			// Only contexts that are currently LOCK are reopened; any other access value is left
			// as it is.
			if(goalSettingAndPlanningRecord.bothGoalContext.access == Record.Common.Access.LOCK)
			{
				goalSettingAndPlanningRecord.bothGoalContext.access = Record.Common.Access.EDIT;
			}
			if(goalSettingAndPlanningRecord.coachingTimelineContext.access == Record.Common.Access.LOCK)
			{
				goalSettingAndPlanningRecord.coachingTimelineContext.access = Record.Common.Access.EDIT;
			}
			UpdateWarningCodes();
		}

		private void ExportDiagram_Click(object sender, RoutedEventArgs e)
		{
			// defaultFilterIndex maps ZH to 1 and every other language to 2, matching the
			// Chinese-then-English order of filterKeys and templatePaths, so those three must stay
			// in step. generateData passes its argument on to CoachingGoalSettingModel.Transform.
			ExportContext exportContext = new()
			{
				titleKey = "S41-1-filenameGoalSetting",
				fileNameKey = "S41-1-filenameGoalSetting",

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
				generateData = i => CoachingGoalSettingModel.Transform(i, goalSettingAndPlanningRecord),
				dataType = typeof(GoalDiagramRecord),
				finalAction = ShowReportStatus,
			};
			windowBaseContext.SetPop(new ExportFile(exportContext));
		}

		private void ShowReportStatus((string code, string message) status)
		{
			// F0 becomes E462 and keeps its message; any other result goes through SuccessAs with
			// M461.
			if (status.code == "F0")
			{
				status = ("E462", status.message);
			}
			else
			{
				status = status.SuccessAs("M461");
			}
			windowBaseContext.SetPopMessageOnDispatcher(status, null, true);
		}

		/// <summary>
		/// Takes and ignores an object so that it can be passed directly as a pop-up callback as
		/// well as called plainly.
		/// </summary>
		private void NavigateBack(object _ = null)
		{
			Navigate(new Screen22(studentId));
		}

		private void UpdateWarningCodes()
		{
			// The null-conditional treats a missing timeline context as not editing, which clears
			// both codes.
			if(goalSettingAndPlanningRecord.coachingTimelineContext?.isEditing ?? false)
			{
				windowBaseContext.shutdownMessageCode =
				windowBaseContext.logoutMessageCode = WARNING_CODE;
			}
			else
			{
				windowBaseContext.shutdownMessageCode =
				windowBaseContext.logoutMessageCode = null;
			}
		}
	}
}
