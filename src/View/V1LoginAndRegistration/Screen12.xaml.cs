/*
 * Drives first-time setup of two supervisor accounts as a sequence of panels held in
 * windowBaseContext.panelId. Progress is kept in the shared GetStartedContext singleton. Buttons
 * create or reset each supervisor through Screen13. Confirmation saves both to the database and
 * stores the returned activation code, and completion shows a message whose action shuts the
 * application down.
 */
using ECOPES.Model.Extension;
using ECOPES.Model.Users;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Users;
using ECOPES.View.CommonControl;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.V1LoginAndRegistration {
	public partial class Screen12 : WindowBase {
		private readonly GetStartedContext getStartedContext = GetStartedContext.Instance;

		public Screen12() : base(12) {
			SupervisorModel.InitializeSupervisorCreationOnce();
			DataContext = getStartedContext;
			// Resumes at the first unfinished step: with no first supervisor it opens panel 1,
			// with a first but no second it opens 2, and with both it opens 3.
			windowBaseContext.panelId = !getStartedContext.hasOne ? "1" : !getStartedContext.hasTwo ? "2" : "3";

			InitializeComponent();
		}

		private void ProceedToCreateOne_Click(object sender, RoutedEventArgs e) {
			// Panel 2 opens only after the information has been marked read; otherwise E102 is
			// shown.
			if (!getStartedContext.isInformationRead) {
				windowBaseContext.status = ("E102", null);
				return;
			}

			windowBaseContext.panelId = "2";
		}

		private void GoToPanel_Click(object sender, RoutedEventArgs e) {
			var panel = (sender as Button)!.CommandParameter.ToString()!;
			windowBaseContext.panelId = panel;
		}

		private void Create_Click(object sender, RoutedEventArgs e) {
			var type = GetParameter(sender);
			Navigate(new Screen13(type));
		}

		private void ResetSupervisor_Click(object sender, RoutedEventArgs e) {
			var creationType = GetParameter(sender);

			// The reset runs only from the confirm action of the W103 popup.
			windowBaseContext.SetPopMessage("W103", _ => {
				getStartedContext.ResetSupervisor(creationType);
				windowBaseContext.status = ("M104", null);
			});
		}

		private void ClearSupervisor_Click(object sender, RoutedEventArgs e) {
			windowBaseContext.SetPopMessage("W135", _ => {
				getStartedContext.ResetSupervisor(CreationType.SupervisorOne);
				getStartedContext.ResetSupervisor(CreationType.SupervisorTwo);
				getStartedContext.isInformationRead = false;
				windowBaseContext.panelId = "1";
				windowBaseContext.status = ("M136", null);
			});
		}

		private void Confirm_Click(object sender, RoutedEventArgs e) {
			var status = UserModelCollation.SaveSupervisorToDatabase(out var activationCode);

			if (!status.IsSuccess()) {
				windowBaseContext.status = status;
				return;
			}

			// Finalizing happens only after the database save has succeeded.
			SupervisorModel.FinalizeSupervisorCreation();
			getStartedContext.activationCode = activationCode;
		}

		private void Complete_Click(object sender, RoutedEventArgs e) {
			var panelId = CompleteButton.CommandParameter.ToString()!;
			windowBaseContext.SetPopMessage(("M105", null), WindowBaseContext.ShutdownAction, true);
			windowBaseContext.panelId = panelId;
		}

		private static CreationType GetParameter(object button) {
			// Unboxes CommandParameter, which must hold a CreationType or the cast throws.
			return (CreationType)(button as Button)!.CommandParameter;
		}
	}
}
