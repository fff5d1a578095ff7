/*
 * An immutable description of one repository step: the Manipulate delegate to run, its clause
 * text, lazily produced parameters and an optional Option. RepositoryAgent runs a list of these in
 * order inside one transaction.
 */
namespace ECOPES.Repository {

    public readonly struct Command {

        public Command(Manipulate manipulate, string clause, System.Lazy<System.Collections.Generic.IEnumerable<object>>? parameters = null, Option? option = null) {
            this.manipulate = manipulate;
            this.clause = clause;
            this.parameters = parameters;
            this.option = option;
        }

        public Manipulate manipulate { get; }

        public string clause { get; }

        public System.Lazy<System.Collections.Generic.IEnumerable<object>>? parameters { get; }

        public Option? option { get; }

        /// <summary>
        /// A null parameter means no parameters at all; any other value becomes a one-element
        /// sequence. A string lands in this overload, since it is not an IEnumerable&lt;object&gt;.
        /// </summary>
        public static Command Create(Manipulate manipulate, string clause, object? parameter, Option? option = null) {
            return new Command(
                       manipulate,
                       clause,
                       parameter == null
                           ? null
                           : new System.Lazy<System.Collections.Generic.IEnumerable<object>>(() => new[] { parameter }, true),
                       option
                   );
        }

        /// <summary>
        /// The sequence itself is captured, so a deferred query is only enumerated when a
        /// manipulation reads Value.
        /// </summary>
        public static Command Create(Manipulate manipulate, string clause, System.Collections.Generic.IEnumerable<object>? parameters = null, Option? option = null) {
            return new Command(
                       manipulate,
                       clause,
                       parameters == null
                           ? null
                           : new System.Lazy<System.Collections.Generic.IEnumerable<object>>(() => parameters, true),
                       option
                   );
        }
    }
}
