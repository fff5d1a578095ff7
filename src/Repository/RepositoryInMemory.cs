/*
 * Runs a LiteDB SQL statement over a list of objects by loading them into a throwaway in-memory
 * database, then returns the result as a table. Row 0 of the table holds the column names and each
 * later row holds one result document. An empty result gives a 0 by 0 array, and a failure gives
 * null with an F status.
 */
using System.Linq;

namespace ECOPES.Repository {

    internal static class RepositoryInMemory {
        private static readonly LiteDB.BsonMapper BSON_MAPPER = new LiteDB.BsonMapper();

        internal static object[,]? QueryForResultSet<T>(string sqlStatement, System.Collections.Generic.IList<T> dataSet, out (string status, string? exceptionMessage) status) {
            // A GUID in N format gives a collection name without hyphens that is unique per call;
            // the statement names its source as {DataSet}.
            var tempDataSetName = $"temp_{System.Guid.NewGuid():N}";

            sqlStatement = sqlStatement.Replace("{DataSet}", tempDataSetName);

            try {
                using var database = new LiteDB.LiteDatabase(":memory:");

                database.GetCollection<T>(tempDataSetName).Insert(dataSet);

                var rows = LiteDB.BsonDataReaderExtensions.ToArray(database.Execute(sqlStatement))
                                   .Select(r => BSON_MAPPER.Deserialize<System.Collections.Generic.Dictionary<string, object?>>(r))
                                   .ToArray();

                // Set before the table is built; an exception after this point overwrites it in a
                // catch.
                status = ("M0", null);

                if (rows.Length == 0) {
                    return new object[0, 0];
                }

                var columnNames = rows[0].Keys.ToArray();
                // One extra row for the header: two result rows with three keys give a 3 by 3
                // array.
                var cells = new object[rows.Length + 1, columnNames.Length];

                for (int columnIndex = 0; columnIndex < columnNames.Length; columnIndex++) {
                    // Only "_u" followed by four hex digits is a character code; any other "_u" stays.
                    cells[0, columnIndex] = System.Text.RegularExpressions.Regex.Unescape(System.Text.RegularExpressions.Regex.Replace(columnNames[columnIndex], "_u(?=[0-9A-Fa-f]{4})", @"\u"));
                }

                for (int rowIndex = 0; rowIndex < rows.Length; rowIndex++) {
                    // Columns follow the first row's keys and are filled by name; a field the row
                    // lacks stays null, and one the first row lacks is left out.
                    for (int columnIndex = 0; columnIndex < columnNames.Length; columnIndex++) {
                        rows[rowIndex].TryGetValue(columnNames[columnIndex], out var value);
                        cells[rowIndex + 1, columnIndex] = value;
                    }
                }

                return cells;
            }
            catch (LiteDB.LiteException ex) {
                status = ("F007", $"{ex.Message} (ErrorCode is {ex.ErrorCode})");
            }
            catch (System.Exception ex) {
                status = ("F008", ex.Message);
            }

            return null;
        }
    }
}
