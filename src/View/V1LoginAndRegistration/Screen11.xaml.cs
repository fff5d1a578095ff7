/*
 * Runs the login screen. The constructor loads the public keys into the session once and shuts
 * down if that load fails. If no keys exist after the load, it sends the user to first-time setup
 * in Screen12. Login reads the password as bytes, checks it through the model, opens Screen15 on
 * success and wipes the bytes on every outcome. Register opens account creation for a coach.
 */
using ECOPES.Model.Extension;
using ECOPES.Model.Users;
using ECOPES.Record;
using ECOPES.Record.Users;
using ECOPES.View.CommonControl;
using ECOPES.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.V1LoginAndRegistration {
	public partial class Screen11 : WindowBase {
		public Screen11() : base(11) {
			InitializeComponent();

			// Keys already held in the session were loaded earlier, so the lookup and the rest of
			// the constructor are skipped.
			if (Session.allPublicKeys != null) {
				return;
			}

			var status = SupervisorModel.AcquirePublicKeys();

			// Any status other than M0 leaves only a shut-down popup.
			if (status.Item1 != "M0") {
				windowBaseContext.SetPopShutDownOnly(status);
				return;
			}

			if (Session.allPublicKeys == null) {
				Navigate(new Screen12 { WindowStartupLocation = WindowStartupLocation.CenterScreen });
			}
			else {
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
				ReplaceLanguageForScreen();
			}
		}

		private async void Login_Click(object sender, RoutedEventArgs e) {
			var trimmedUsername = Username.Text.Trim();
			byte[]? password = null;

			try {
				PasswordBoxUtility.Read(Password, out password);
				var status = await UserModelCollation.Login(trimmedUsername, password);

				if (!status.IsSuccess()) {
					windowBaseContext.status = status.ErrorAs("E101");
					return;
				}

				Navigate(new Screen15());
			}
			finally {
				// Zeroes the password bytes whether login succeeded, failed or threw.
				Array.Clear(password!, 0, password!.Length);
				GC.Collect();
			}
		}

		private void Register_Click(object sender, RoutedEventArgs e) {
			Navigate(new Screen13(CreationType.Coach));
		}
	}
}
