/*
 * A password reset screen for one user. The constructor loads a ResetPasswordContext; if loading
 * fails, it uses an empty context and shows a popup that leads back to Screen15. Submit reads
 * three password boxes into byte arrays, checks the new password and its retype, calls
 * ResetPassword with the new and old passwords, and then zeroes the arrays. Losing focus re-runs
 * the checks only after a change. The retype check runs only once the retype box has been left.
 * Resetting one's own password logs the user out; resetting anyone else's returns to Screen15.
 */
using ECOPES.Model.Extension;
using ECOPES.Model.Users;
using ECOPES.Model.Utility;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Wpf;
using ECOPES.Wpf.AttachedProperties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.V1LoginAndRegistration
{
    /// <summary>
    /// Interaction logic for Screen14.xaml
    /// </summary>
    public partial class Screen14
    {
        private readonly ResetPasswordContext resetPasswordContext;

        public Screen14(int userId) : base(14)
        {
            (string code, string value) operationResult;

            resetPasswordContext = UserModel.GetResetPasswordContext(userId, out operationResult);
            if (!operationResult.IsSuccess())
            {
                // An empty context keeps the bindings working while the error popup leads back.
                resetPasswordContext = new ResetPasswordContext();
                windowBaseContext.SetPopMessage(operationResult.ErrorAs("E122"), NavigateBack, false);
            }

            // DataContext is set before InitializeComponent so the bindings resolve as the XAML
            // loads.
            DataContext = resetPasswordContext;
            InitializeComponent();
        }

        private async void Submit_Click(object sender, RoutedEventArgs e)
        {
            int userId = resetPasswordContext.selectedUser.id;
            (string code, string value) operationResult;

            // The checks are combined with &= rather than &&, so both run and both error flags
            // update even when the first check fails.
            bool verified = true;
            byte[] passwordOne = null;
            byte[] passwordTwo = null;
            byte[] passwordOld = null;
            try
            {
                PasswordBoxUtility.Read(Password, out passwordOne);
                PasswordBoxUtility.Read(Retype, out passwordTwo);
                PasswordBoxUtility.Read(Original, out passwordOld);
                verified &= VerifyPassword(passwordOne);
                verified &= VerifyRetype(passwordOne, passwordTwo);
                if (!verified)
                {
                    return;
                }

                // The call is awaited inside the try block, so the arrays are zeroed only after
                // ResetPassword has finished with them.
                operationResult = await UserModelCollation.ResetPassword(userId, passwordOne, passwordOld);
            }
            finally
            {
                // The byte copies are zeroed on every exit, including the early return when a
                // check fails.
                Array.Clear(passwordOne, 0, passwordOne.Length);
                Array.Clear(passwordTwo, 0, passwordTwo.Length);
                Array.Clear(passwordOld, 0, passwordOld.Length);
                GC.Collect();
            }
            if (!operationResult.IsSuccess())
            {
                // For example, a failure whose value is "History" shows E123, and any other
                // failure shows E124.
                windowBaseContext.status = operationResult.ErrorAs(operationResult.value == "History" ? "E123" : "E124");
                return;
            }

            // If the reset user is the one logged in, the popup's callback clears the session and
            // opens the login screen; otherwise it returns to Screen15.
            windowBaseContext.SetPopMessage(("M125", null), (Session.currentUserId == userId) ? new Action<object>(LogOut) : new Action<object>(NavigateBack), true);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            NavigateBack();
        }

        private void NavigateBack(object _ = null)
        {
            Navigate(new Screen15());
        }

        private void LogOut(object _)
        {
            Session.Clear();
            Navigate(new Screen11());
        }

        /// <summary>
        /// Set by any PasswordChanged event and cleared after a lost-focus check, so leaving a box
        /// without typing triggers no check.
        /// </summary>
        private bool hasAnyPasswordChange = false;
        private void Any_PasswordChanged(object sender, RoutedEventArgs e)
        {
            hasAnyPasswordChange = true;
        }

        /// <summary>
        /// Once the retype box has been left after a change, the match check also runs whenever the
        /// password box loses focus.
        /// </summary>
        private bool hasRetypeTouched = false;
        private void Password_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!hasAnyPasswordChange)
            {
                return;
            }

            bool isRetype = ((PasswordBox)sender).Name.Equals(nameof(Retype));
            if (isRetype)
            {
                hasRetypeTouched = true;
            }

            byte[] passwordOne = null;
            byte[] passwordTwo = null;
            try
            {
                PasswordBoxUtility.Read(Password, out passwordOne);
                PasswordBoxUtility.Read(Retype, out passwordTwo);
                // Leaving the retype box does not re-check the password rules, only the match.
                if (!isRetype)
                {
                    VerifyPassword(passwordOne);
                }
                if (hasRetypeTouched)
                {
                    VerifyRetype(passwordOne, passwordTwo);
                }
            }
            finally
            {
                Array.Clear(passwordOne, 0, passwordOne.Length);
                Array.Clear(passwordTwo, 0, passwordTwo.Length);
            }

            hasAnyPasswordChange = false;
        }

        private bool VerifyPassword(byte[] password)
        {
            ValidationHelper.PasswordError error = ValidationHelper.VerifyPassword(password);
            // The error enum is stored as an int flag and pushed to its binding source so the view
            // shows it; None is the only passing value.
            Placeholder.SetErrorFlag(Password, (int)error);

            Password.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
            return error == ValidationHelper.PasswordError.None;
        }

        private bool VerifyRetype(byte[] password, byte[] retype)
        {
            ValidationHelper.PasswordError error = ValidationHelper.VerifyRetype(password, retype);
            Placeholder.SetErrorFlag(Retype, (int)error);

            Retype.GetBindingExpression(Placeholder.ErrorFlagProperty).UpdateSource();
            return error == ValidationHelper.PasswordError.None;
        }
    }
}
