/*
 * Holds the generic operations a Command can name as its Manipulate delegate. Each one works on
 * the LiteDB collection for its type parameter through the agent's open database and returns its
 * outcome as an object array. Parameters are turned into BsonValue arrays that clause expressions
 * address by position. Option lets an operation append clause text computed from earlier result
 * sets in the same agent, and lets Find and SQL copy their rows into a list supplied by the
 * caller.
 */
using System.Linq;

namespace ECOPES.Repository {

    public static class Manipulations {

        public static object[] Find<Entity>(RepositoryAgent context, string? clause, System.Lazy<System.Collections.Generic.IEnumerable<object>>? parameters, Option? option) {
            var collection = context.database.GetCollection<Entity>();
            var details = option?.includeDetails;

            if (details != null) {
                foreach (var detail in details) {
                    // Each path becomes an Include on the query, so referenced documents are
                    // loaded along with the rows.
                    collection = collection.Include(LiteDB.BsonExpression.Create(detail));
                }
            }

            // With no clause, every document is returned, and neither fromPrevious nor result is
            // consulted.
            if (clause == null) {
                return collection.FindAll().Cast<object>().ToArray();
            }

            if (option?.fromPrevious != null) {
                clause += option.fromPrevious(context.resultSets, context.currentCursor);
            }

            var values = (parameters == null ? null : parameters.Value.Select(p => new LiteDB.BsonValue(p)).ToArray()) ?? new LiteDB.BsonValue[] { };
            var rows = collection.Find(
                                 LiteDB.BsonExpression.Create(clause, values),
                                 0,
                                 int.MaxValue
                             ).Cast<object>().ToArray();

            // The result list is filled only while it is empty. If several commands share one
            // Option, the first to return rows wins; an empty read leaves the list open for the
            // next command.
            if (option is {result.Count: 0}) {
                option.result.AddRange(rows);
            }

            return rows;
        }

        public static object[] Upsert<Entity>(RepositoryAgent context, string? _, System.Lazy<System.Collections.Generic.IEnumerable<object>>? entities, Option? __) {
            // entities must be non-null and each item must be an Entity, or the cast throws; the
            // reply is a one-element array holding the count LiteDB returns.
            var enumerable = entities!.Value.Cast<Entity>().ToArray();
            var count = context.database.GetCollection<Entity>().Upsert(enumerable);

            return new object[] { count };
        }

        public static object[] Insert<Entity>(RepositoryAgent context, string? _, System.Lazy<System.Collections.Generic.IEnumerable<object>>? entities, Option? __) {
            var enumerable = entities!.Value.Cast<Entity>().ToArray();
            var count = context.database.GetCollection<Entity>().Insert(enumerable);

            return new object[] { count };
        }

        public static object[] Update<Entity>(RepositoryAgent context, string clause, System.Lazy<System.Collections.Generic.IEnumerable<object>>? parameters, Option? _) {
            // The lazy match splits at the first WHERE after SET. For example, "SET { a: @0 }
            // WHERE _id = @1" gives setter "{ a: @0 }" and filter "_id = @1". Both share one
            // parameter array, so indexes run across the whole clause.
            var match = System.Text.RegularExpressions.Regex.Match(clause, @"\s*SET\s+(.+?)\s+WHERE\s+(.+)\s*");

            if (!match.Success) {
                throw new System.ArgumentException("Parameter `clause` must in the format 'SET ... WHERE ...'.");
            }

            var values = (parameters == null ? null : parameters.Value.Select(p => new LiteDB.BsonValue(p)).ToArray()) ?? new LiteDB.BsonValue[] { };
            var setter = LiteDB.BsonExpression.Create(match.Groups[1].Value, values);
            var filter = LiteDB.BsonExpression.Create(match.Groups[2].Value, values);
            var count = context.database.GetCollection<Entity>().UpdateMany(setter, filter);

            return new object[] { count };
        }

        public static object[] Delete<Entity>(RepositoryAgent context, string clause, System.Lazy<System.Collections.Generic.IEnumerable<object>>? parameters, Option? option) {
            if (option?.fromPrevious != null) {
                clause += option.fromPrevious(context.resultSets, context.currentCursor);
            }

            var collection = context.database.GetCollection<Entity>();
            var values = (parameters == null ? null : parameters.Value.Select(p => new LiteDB.BsonValue(p)).ToArray()) ?? new LiteDB.BsonValue[] { };
            var count = collection.DeleteMany(LiteDB.BsonExpression.Create(clause, values));

            return new object[] { count };
        }

        public static object[] SQL<Entity>(RepositoryAgent context, string sql, System.Lazy<System.Collections.Generic.IEnumerable<object>>? parameters, Option? option) {
            var values = (parameters == null ? null : parameters.Value.Select(p => new LiteDB.BsonValue(p)).ToArray()) ?? new LiteDB.BsonValue[] { };

            if (option?.fromPrevious != null) {
                sql += option.fromPrevious(context.resultSets, context.currentCursor);
            }

            var documents = LiteDB.BsonDataReaderExtensions.ToArray(context.database.Execute(sql, values));
            // A fresh mapper is used here, so the settings placed on the global mapper do not
            // apply to these rows.
            var bsonMapper = new LiteDB.BsonMapper();
            var rows = documents.Select(r => bsonMapper.Deserialize<Entity>(r)).Cast<object>().ToArray();

            if (option?.result is {Count: 0}) {
                option.result.AddRange(rows);
            }

            return rows;
        }
    }

    public class Option {
        public string[]? includeDetails { get; set; }

        public System.Collections.Generic.List<object>? result { get; set; }

        /// <summary>
        /// Receives the agent's result sets and the index of the running command, and returns text
        /// to append to the clause.
        /// </summary>
        public System.Func<System.Collections.Generic.List<object[]>, int, string>? fromPrevious { get; set; }
    }
}
