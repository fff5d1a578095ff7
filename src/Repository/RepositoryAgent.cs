/*
 * Runs a list of Commands against the application's LiteDB file inside one transaction and turns
 * the outcome into a status code with an optional message. Each command's delegate receives the
 * agent itself, so it can read the open database, the current index and the result sets of
 * commands already run. Results are stored by command index. Static helpers wrap a single command
 * in a fresh agent and return its first result set.
 */
using System.Linq;

namespace ECOPES.Repository {

    public class DataIntegrityException : System.Exception {

        public DataIntegrityException(string? message = null) : base(message) { }
    }

    public delegate object[] Manipulate(RepositoryAgent context, string clause, System.Lazy<System.Collections.Generic.IEnumerable<object>>? parameters, Option? option);

    public class RepositoryAgent {

        private RepositoryAgent() {
            // These flags are set on the process-wide mapper every time an agent is built, so
            // empty strings stay empty and whitespace is kept in all mapping done through Global.
            LiteDB.BsonMapper.Global.EmptyStringToNull = false;
            LiteDB.BsonMapper.Global.TrimWhitespace = false;
        }

        public RepositoryAgent(System.Collections.Generic.IList<Command> commands) : this() {
            this.commands = commands;
            // One null slot per command, so each index exists before Execute writes to it; slots
            // of commands that are never reached stay null.
            resultSets = new object[commands.Count][].ToList();

        }

        public System.Collections.Generic.List<object[]> resultSets { get; }

        public LiteDB.LiteDatabase database { get; private set; } = null!;

        public int currentCursor { get; private set; }

        private readonly System.Collections.Generic.IList<Command> commands;

        private static object[]? Run(Command command, bool readOnly, out (string, string?) status) {
            var context = new RepositoryAgent(new Command[] { command });

            status = context.Execute(readOnly);

            return context.resultSets[0];
        }

        public static Entity[]? Read<Entity>(Command command, out (string, string?) status) {
            // Opens the database writable. A failed run leaves slot 0 null, so Read returns null
            // and the reason is found in status.
            var results = Run(command, false, out status);

            return results == null ? null : results.Cast<Entity>().ToArray();
        }

        public static (string status, string? exceptionMessage) Run(Command command) {
            Run(command, false, out var status);

            return status;
        }

        public (string status, string? exceptionMessage) Execute(bool readOnly = false) {
            (string status, string? exceptionMessage) result = default;

            try {
                using var database = this.database = new LiteDB.LiteDatabase(
                                             string.Format(
                                                 "{0};ReadOnly={1}",
                                                 ECOPES.Record.Session.CONNECTION_STRING,
                                                 readOnly
                                             )
                                         );

                // A file whose user version is 0 is reported as missing, which gives F003.
                if (database.UserVersion == 0) {
                    throw new System.IO.FileNotFoundException(@"Database version is ZERO!");
                }

                var count = this.commands.Count;

                database.BeginTrans();

                // Any exception stops the loop before Commit, so later commands do not run and
                // Commit is never reached.
                for (int i = 0; i < count; i++) {
                    this.currentCursor = i;

                    var command = this.commands[i];

                    this.resultSets[i] = command.manipulate(this, command.clause, command.parameters, command.option);
                }

                database.Commit();

                // M0 marks success; each catch below maps one kind of exception to its own F code,
                // with F000 for anything not listed.
                result = ("M0", null);
            }
            catch (DataIntegrityException ex) {
                result = ("F001", ex.Message);
            }
            catch (System.IO.DirectoryNotFoundException) {
                result = ("F002", null);
            }
            catch (System.IO.FileNotFoundException) {
                result = ("F003", null);
            }
            catch (System.UnauthorizedAccessException) {
                result = ("F004", null);
            }
            catch (LiteDB.LiteException ex) {
                // A duplicate key gets its own status F006; other LiteDB errors carry message and
                // code.
                result = ex.ErrorCode == LiteDB.LiteException.INDEX_DUPLICATE_KEY ? ("F006", null) : ("F005", $"{ex.Message} (Error Code is {ex.ErrorCode})");
            }
            catch (System.Exception ex) {
                result = ("F000", ex.Message);
            }

            return result;
        }
    }
}
