/*
 * Binds the account form for creating or updating a supervisor or coach and validates it with data
 * annotations. `supervisorName` and `coachName` both read and write `name`, so each form binds the
 * alias carrying its own error code. Password problems arrive as PasswordError bit flags, and each
 * CustomValidation checks one bit. The entered activation code is compared with one fetched lazily
 * from `UserVerificationModel` and cached.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ECOPES.Record.Users;
using ECOPES.Model.Utility;
using ECOPES.Model.Users;

using static ECOPES.Model.Utility.ValidationHelper;

namespace ECOPES.Record._ViewModel {
    public class CreateAccountRecord {
        private PasswordError _passwordError, _retypeError;
        /// <summary>
        /// Cache behind `activationCodeReal`. It stays null until that property is first read.
        /// </summary>
        public string _activationCodeReal;
        public const int UPDATE_OFFSET = 1001;

        [Required(ErrorMessage = "E106")]
        [MaxLength(100, ErrorMessage = "E106")]
        public string schoolName { get; set; }

        [Required(ErrorMessage = "E107")]
        [StringLength(40, MinimumLength = 2, ErrorMessage = "E107")]
        public string supervisorName { 
            get => name;
            set => name = value;
        }

        [Required(ErrorMessage = "E108")]
        [StringLength(40, MinimumLength = 2, ErrorMessage = "E108")]
        public string coachName {
            get => name;
            set => name = value;
        }
        
        [Required(ErrorMessage = "E110")]
        [StringLength(20, MinimumLength = 3, ErrorMessage = "E110")]
        [RegularExpression("^[a-zA-Z0-9]+$", ErrorMessage = "E111")]
        public string username { get; set; }
        
        [CustomValidation(typeof(FlagValidator), "ValidateBit0", ErrorMessage = "E112")]
        [CustomValidation(typeof(FlagValidator), "ValidateBit1", ErrorMessage = "E113")]
        [CustomValidation(typeof(FlagValidator), "ValidateBit2", ErrorMessage = "E114")]
        public int passwordError {
            // Exposed as int so FlagValidator can test the bits of the enum value.
            get => (int)_passwordError;
            set => _passwordError = (PasswordError)value;
        }

        [CustomValidation(typeof(FlagValidator), "ValidateBit0", ErrorMessage = "E115")]
        public int retypeError {
            get => (int)_retypeError;
            set => _retypeError = (PasswordError)value;
        }

        /// <summary>
        /// Compare looks up the `activationCodeReal` property by name, so reading that property
        /// triggers the fetch.
        /// </summary>
        [Compare("activationCodeReal", ErrorMessage = "E116")]
        public string activationCode { get; set; }

        /// <summary>
        /// Fetched on first read and cached. A null result leaves the cache empty, so the next read
        /// fetches again.
        /// </summary>
        public string activationCodeReal => _activationCodeReal ??  (_activationCodeReal = UserVerificationModel.ActivationCode);
        
        [MaxLength(40, ErrorMessage = "E109")]
        public string post { get; set; } = "";

        public int id { get; set; }
        public CreationType creationType { get; set; }
        public DateTime creationTime { get; set; }
        
        public bool isCreating => creationType != CreationType.Update;
        /// <summary>
        /// An existing account (id other than 0) is checked through SupervisorModel. A new one is
        /// judged by its creationType.
        /// </summary>
        public bool isCoach => id != 0 ? SupervisorModel.IsCoach(id) : creationType == CreationType.Coach;
        
        /// <summary>
        /// Updates map to 1001 plus the id's position in SUPERVISOR_ID. For example, position 1
        /// gives 1002. Other types use their enum value.
        /// </summary>
        public int headingIdentifier => creationType == CreationType.Update ? UPDATE_OFFSET + SupervisorModel.SUPERVISOR_ID.IndexOf(id) : (int)creationType;
        
        /// <summary>
        /// Common property in both <code>supervisorName</code> and <code>coachName</code>.
        /// </summary>
        public string name { get; set; }
    }
}
