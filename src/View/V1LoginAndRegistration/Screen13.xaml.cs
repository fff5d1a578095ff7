/*
 * Creates or edits an account across two panels. Panel 1 collects and validates the fields and
 * passwords. Confirm passes the record and password to UserModelCollation.Prepare and moves to
 * panel 2, and Submit saves through the same collation instance. The creation type decides which
 * fields are validated and which screen NavigateBack returns to. Password bytes are read from the
 * boxes when needed and zeroed after each use; field errors come from binding validation, password
 * errors from an error-flag property.
 */
using ECOPES.Model.Extension;
using ECOPES.Model.Users;
using ECOPES.Model.Utility;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Users;
using ECOPES.View.CommonControl;
using ECOPES.Wpf;
using ECOPES.Wpf.AttachedProperties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ECOPES.View.V1LoginAndRegistration {
	public partial class Screen13 : WindowBase {
		/// <summary>
		/// Update only when the screen is built from an existing id; this value selects
		/// textboxCount and the NavigateBack target.
		/// </summary>
		private readonly CreationType creationType;
		private readonly CreateAccountRecord createAccountRecord;

		/// <summary>
		/// Set by any password edit and cleared after the next focus-out check, so an unchanged
		/// field is not checked again.
		/// </summary>
		private bool hasAnyPasswordChange;
		/// <summary>
		/// Once true, every later focus-out also checks that the retype matches the password.
		/// </summary>
		private bool hasRetypeTouched;

		private readonly UserModelCollation userModelCollation = new();

		public Screen13(CreationType creationType) : base(13) {
			if (creationType == CreationType.Update) {
				throw new ArgumentException("Use constructor containing `id` for update.");
			}

			this.creationType = creationType;

			var record = new CreateAccountRecord { creationType = creationType };

			DataContext = record;
			createAccountRecord = record;

			InitializeComponent();
		}

		public Screen13(int id) : base(13) {
			if (id < 100) {
				throw new ArgumentException("Invalid `id`.");
			}

			creationType = CreationType.Update;

			createAccountRecord = UserModelCollation.Retrieve(id, out var status);

			// On a failed load the screen still initializes, with an empty record and no
			// DataContext, and the popup returns to Screen15.
			if (!status.IsSuccess()) {
				createAccountRecord = new();
				InitializeComponent();
				windowBaseContext.SetPopMessage(status, NavigateBack, true);
				return;
			}

			DataContext = createAccountRecord;

			InitializeComponent();
		}

		private async void Confirm_Click(object sender, RoutedEventArgs e) {
			var allGood = true;

			BindingExpression[] expressions = [
				SchoolName.GetBindingExpression(TextBox.TextProperty),
				createAccountRecord.isCoach ? CoachName.GetBindingExpression(TextBox.TextProperty)
				: SupervisorName.GetBindingExpression(TextBox.TextProperty),
				Post.GetBindingExpression(TextBox.TextProperty),
				Username.GetBindingExpression(TextBox.TextProperty),
				ActivationCode.GetBindingExpression(TextBox.TextProperty),
			];

			// UpdateSource pushes each field's text so its validation runs, and &= carries on past
			// a failure so every field shows its error. With textboxCount 4, the fifth expression
			// (ActivationCode) is skipped, so only Coach validates it.
			for (var index = 0; index < textboxCount; index++) {
				expressions[index].UpdateSource();
				allGood &= !expressions[index].HasValidationError;
			}

			byte[]? passwordOne = null;
			byte[]? passwordTwo = null;

			try {
				if (creationType != CreationType.Update) {
					PasswordBoxUtility.Read(Password, out passwordOne);
					PasswordBoxUtility.Read(Retype, out passwordTwo);

					allGood &= VerifyPassword(passwordOne);
					allGood &= VerifyRetype(passwordOne, passwordTwo);
				}
				else {
					// Update shall not change stored password. Therefore, create
					// two 0-length arrays for passing to model.
					passwordOne = new byte[0]; passwordTwo = new byte[0];
				}

				// Returning here still runs the finally block, which zeroes both arrays.
				if (!allGood) return;

				await userModelCollation.Prepare(createAccountRecord, passwordOne);
				windowBaseContext.panelId = "2";
			}
			finally {
				Array.Clear(passwordOne!, 0, passwordOne!.Length);
				Array.Clear(passwordTwo!, 0, passwordTwo!.Length);
				GC.Collect();
			}
		}

		private void Cancel_Click(object sender, RoutedEventArgs e) {
			NavigateBack();
		}

		private void Submit_Click(object sender, RoutedEventArgs e) {
			var status = userModelCollation.Save();

			if (!status.IsSuccess()) {
				// F006 is replaced by E137 for a coach and by E138 otherwise; any other failure is
				// shown as returned.
				windowBaseContext.status = status.Item1 == "F006"
					? (createAccountRecord.isCoach ? "E137" : "E138", null)
					: status;
				return;
			}

			// headingIdentifier must be one of the dictionary keys, or the lookup throws
			// KeyNotFoundException.
			var successCode = SUCCESS_CODES[createAccountRecord.headingIdentifier];
			windowBaseContext.SetPopMessage((successCode, null), NavigateBack, true);
		}

		private void Back_Click(object sender, RoutedEventArgs e) {
			windowBaseContext.panelId = "1";
		}

		/// <summary>
		/// The unused parameter lets this method serve as a popup callback.
		/// </summary>
		private void NavigateBack(object? _ = null) {
			switch (creationType) {
				case CreationType.SupervisorOne:
				case CreationType.SupervisorTwo:
					Navigate(new Screen12());
					break;

				case CreationType.Coach:
					Navigate(new Screen11());
					break;

				case CreationType.Update:
					Navigate(new Screen15());
					break;
			}
		}

		private void Any_PasswordChanged(object sender, RoutedEventArgs e) {
			hasAnyPasswordChange = true;
		}

		private void Password_LostFocus(object sender, RoutedEventArgs e) {
			if (!hasAnyPasswordChange) {
				return;
			}

			// Leaving Password checks the password. Leaving Retype marks it touched, and from then
			// on the match is checked on focus-out from either field.
			var isRetype = (sender as PasswordBox)!.Name == nameof(Retype);

			if (isRetype) {
				hasRetypeTouched = true;
			}

			byte[]? password = null;
			byte[]? retype = null;

			try {
				PasswordBoxUtility.Read(Password, out password);
				PasswordBoxUtility.Read(Retype, out retype);

				if (!isRetype) {
					VerifyPassword(password);
				}

				if (hasRetypeTouched) {
					VerifyRetype(password, retype);
				}
			}
			finally {
				Array.Clear(password!, 0, password!.Length);
				Array.Clear(retype!, 0, retype!.Length);
			}

			hasAnyPasswordChange = false;
		}

		private bool VerifyPassword(byte[] password) {
			var result = ValidationHelper.VerifyPassword(password);
			// The enum result is stored as an int in the error flag and pushed to its binding
			// source; only PasswordError.None counts as valid.
			Password.SetCurrentValue(Placeholder.ErrorFlagProperty, (int)result);
			Password.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
			return result == ValidationHelper.PasswordError.None;
		}

		private bool VerifyRetype(byte[] password, byte[] retype) {
			var result = ValidationHelper.VerifyRetype(password, retype);
			Retype.SetCurrentValue(Placeholder.ErrorFlagProperty, (int)result);
			Retype.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
			return result == ValidationHelper.PasswordError.None;
		}

		private int textboxCount =>
			creationType switch {
				CreationType.Coach => 5,
				_ => 4
			};

		private const int UPDATE_OFFSET = 1001;

		private static readonly Dictionary<int, string> SUCCESS_CODES = new()
		{
			{ 1, "M117" },
			{ 2, "M118" }, { 10, "M119" },
			{ UPDATE_OFFSET, "M120" }, { UPDATE_OFFSET + 1, "M120" },
			{ 1000, "M121" }
		};
	}
}
