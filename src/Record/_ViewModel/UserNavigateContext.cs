/*
 * Bindable navigation state for the coach-and-students list: the filtered list, a debounced search
 * box, the initials display setting and the current user's details. Setting searchText stores the
 * text, raises a change and hands PerformSearch to DebounceHelper, while instantSearch runs the
 * search at once. PerformSearch replaces the whole collection and then reassigns isInitialOnly, so
 * the fresh student rows follow the current setting. currentUser reads the first entry of
 * Session.userBriefs, so the session must hold at least one brief before currentUser, isCoach or
 * activationCode is read.
 */
using ECOPES.Model.Extension;
using ECOPES.Model.Users;
using ECOPES.Model.Utility;
using ECOPES.Record.Common;
using ECOPES.Record.Users;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ECOPES.Record._ViewModel

{
    public class UserNavigateContext : INotifyPropertyChanged
    {
        private bool _isInitialOnly = true;
        private readonly DebounceHelper debounceHelper = new();
        private string _searchText = "";
        private string _activationCode;

        public bool isInitialOnly
        {
            get => _isInitialOnly;
            set
            {
                _isInitialOnly = value;
                // Pushes the initials setting into every existing student row so they redraw in
                // place. A search pushes it again into the rows it rebuilds.
                if (coachAndStudentsRecords != null)
                {
                    foreach (var c in coachAndStudentsRecords)
                    {
                        foreach (var s in c.studentBriefContexts)
                        {
                            s.isInitialOnly = value;
                        }
                    }
                }
                OnPropertyChanged();
            }
        }

        public string searchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged();
                // Passes the search to DebounceHelper instead of running it inline, unlike
                // instantSearch.
                debounceHelper.Debounce(PerformSearch);
            }
        }

        private void PerformSearch()
        {
            var result = UserModelCollation.FilterCoachAndStudents(searchText);
            // A null filter result leaves the collection null, which the isInitialOnly setter
            // checks for before walking the rows.
            coachAndStudentsRecords = result != null ? result.ToObservable() : null;
            OnPropertyChanged(nameof(coachAndStudentsRecords));
            isInitialOnly = _isInitialOnly;
        }

        /// <summary>
        /// Filled with the result for an empty search text when the context is created.
        /// </summary>
        public ObservableCollection<CoachAndStudentsRecord> coachAndStudentsRecords { get; set; } = new ObservableCollection<CoachAndStudentsRecord>(UserModelCollation.FilterCoachAndStudents(""));

        public UserBrief currentUser => Session.userBriefs[0];

		/// <summary>
		/// Computed on first read and cached in _activationCode: a coach sees "----" and anyone
		/// else sees UserVerificationModel.ActivationCode. A later change in coach status does not
		/// refresh the cached value.
		/// </summary>
		public string activationCode => _activationCode ??= isCoach ? "----" : UserVerificationModel.ActivationCode;

        public bool isCoach => SupervisorModel.IsCoach(currentUser.id);

        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICommand instantSearch =>
            new RelayCommand(parameter =>
            {
                // Writes the backing field and raises searchText's change itself, which bypasses
                // the setter's debounce so the search runs once, right away.
                _searchText = parameter.ToString();
                OnPropertyChanged(nameof(searchText));
                PerformSearch();
            });
    }
}
