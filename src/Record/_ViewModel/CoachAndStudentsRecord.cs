/*
 * Pairs a coach's id and name with an observable list of student contexts for binding.
 */
namespace ECOPES.Record._ViewModel {

    public class CoachAndStudentsRecord {

        public int id { get; set; }

        public string name { get; set; } = null!;

        public System.Collections.ObjectModel.ObservableCollection<StudentBriefContext> studentBriefContexts { get; set; } = null!;

        /// <summary>
        /// Write-only: null yields an empty collection; any other value must be a
        /// StudentBriefContext array, or the cast throws InvalidCastException.
        /// </summary>
        public System.Collections.IEnumerable? _studentBriefContexts {
            set {
                this.studentBriefContexts = value == null
                                                ? new System.Collections.ObjectModel.ObservableCollection<StudentBriefContext>()
                                                : new System.Collections.ObjectModel.ObservableCollection<StudentBriefContext>((StudentBriefContext[]) value);
            }
        }
    }
}
