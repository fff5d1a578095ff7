/*
 * Holds the state of the get-started flow as one shared instance: whether the information was
 * read, two pending supervisor slots with their keep flags, and the activation code. Setters raise
 * notifications for the readiness flags derived from them. `ResetSupervisor` empties one slot and
 * clears its keep flag.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ECOPES.Record.Users;

namespace ECOPES.Record._ViewModel {
    public class GetStartedContext : INotifyPropertyChanged {
        private bool _isInformationRead, _isSupervisorOneKept, _isSupervisorTwoKept;
        private string _activationCode;

        public bool isInformationRead {
            get => _isInformationRead;
            set {
                _isInformationRead = value;
                OnPropertyChanged();
            }
        }

        public bool isSupervisorOneKept {
            get => _isSupervisorOneKept;
            set {
                _isSupervisorOneKept = value;

                OnPropertyChanged();
                OnPropertyChanged(nameof(hasSupervisorOneReady));
            }
        }

        public bool isSupervisorTwoKept {
            get => _isSupervisorTwoKept;
            set {
                _isSupervisorTwoKept = value;

                OnPropertyChanged();
                OnPropertyChanged(nameof(hasSupervisorTwoReady));
            }
        }
        
        public string activationCode {
            get => _activationCode;
            set {
                _activationCode = value;
                
                OnPropertyChanged();
                OnPropertyChanged(nameof(isActivationCodeEmpty));
            }
        }

        /// <summary>
        /// Slot 0 is supervisor one and slot 1 is supervisor two. The array needs at least two
        /// elements before any `has*` property is read.
        /// </summary>
        public UserBundle[] pendingSupervisors { get; set; }
        
        public bool hasOne => pendingSupervisors[0] is not null;
        public bool hasTwo => pendingSupervisors[1] is not null;
        
        /// <summary>
        /// A supervisor is ready only when its slot is filled and the user chose to keep it.
        /// </summary>
        public bool hasSupervisorOneReady => _isSupervisorOneKept && pendingSupervisors[0] is not null;
        public bool hasSupervisorTwoReady => _isSupervisorTwoKept && pendingSupervisors[1] is not null;
        
        /// <summary>
        /// Only null counts as empty. An empty string does not.
        /// </summary>
        public bool isActivationCodeEmpty => activationCode is null;
        
        /// <summary>
        /// The creation type maps to a slot index. Index 0 clears supervisor one, and any other
        /// index clears supervisor two. The keep-flag setter also announces the ready flag, and the
        /// `has*` notification follows.
        /// </summary>
        public void ResetSupervisor(CreationType creationType) {
            var index = Model.Users.SupervisorModel.ToSupervisorIndex(creationType);
            
            pendingSupervisors[index] = null;
            if (index == 0) {
                isSupervisorOneKept = false;
                OnPropertyChanged(nameof(hasOne));
            }
            else {
                isSupervisorTwoKept = false;
                OnPropertyChanged(nameof(hasTwo));
            }
        }
        
        /// <summary>
        /// The private constructor leaves `Instance` as the only object.
        /// </summary>
        private GetStartedContext() {}
        
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public static GetStartedContext Instance { get; } = new GetStartedContext();
    }
}
