/*
 * Backs a password reset screen: a list of users with a selected index, a supervisor, and flags
 * for password and retype errors. The error properties store their values as
 * ValidationHelper.PasswordError and expose them as int for the flag validators. Their setters
 * raise no change event.
 */
using ECOPES.Entity;
using ECOPES.Model.Utility;
using ECOPES.Record.Users;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace ECOPES.Record._ViewModel
{
	public class ResetPasswordContext : INotifyPropertyChanged
	{
		private ValidationHelper.PasswordError _passwordError;
		private ValidationHelper.PasswordError _retypeError;

		public int _selected;
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit0), ErrorMessage = "E112")]
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit1), ErrorMessage = "E113")]
		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit2), ErrorMessage = "E114")]
		public int passwordError { get => (int)_passwordError; set => _passwordError = (ValidationHelper.PasswordError)value; }

		[CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit0), ErrorMessage = "E115")]
		public int retypeError { get => (int)_retypeError; set => _retypeError = (ValidationHelper.PasswordError)value; }

		/// <summary>
		/// Setting selected also notifies selectedUser. Writing the public _selected field directly
		/// skips both notifications.
		/// </summary>
		public int selected { get => _selected; set { _selected = value; OnPropertyChanged(); OnPropertyChanged(nameof(selectedUser)); } }
		public UserDetailRecord[] userDetailRecords { get;  set; }

		public int? supervisorId { get;  set; }
		public string supervisorName { get;  set; }

		/// <summary>
		/// Indexes userDetailRecords directly, so it throws when the array is null or the index is
		/// out of range.
		/// </summary>
		public UserDetailRecord selectedUser { get => userDetailRecords[_selected]; }
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
