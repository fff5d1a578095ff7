/*
 * Bindable row for one student that raises PropertyChanged when the initials setting or the status
 * changes. displayName depends on isInitialOnly, so that setter also raises a change for
 * displayName; the status setter raises only its own name. studentName must be set before
 * displayName is read.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ECOPES.Entity;
using ECOPES.Model.Extension;

namespace ECOPES.Record._ViewModel
{
    public class StudentBriefContext : INotifyPropertyChanged
    {
        private bool _isInitialOnly = true;
        private Status  _status;

        public int id { get; set; }
        public int schoolYear { get; set; }
        public string? studentName { get; set; }
        public bool isCoach { get; set; }

        public bool isInitialOnly
        {
            get => _isInitialOnly;
            set
            {
                _isInitialOnly = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(displayName));
            }
        }

        public Status status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With initials on, the name goes through DisplayAsInitials; with them off, it is returned
        /// unchanged.
        /// </summary>
        public string displayName => _isInitialOnly ? studentName!.DisplayAsInitials() : studentName!;

        /// <summary>
        /// Joins the year with the last two digits of the next year, e.g. 2023 gives "2023/24";
        /// 2099 gives "2099/0" because the modulo leaves no leading zero.
        /// </summary>
        public string schoolYearDescription => $"{schoolYear}/{(schoolYear + 1) % 100}";
        
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
