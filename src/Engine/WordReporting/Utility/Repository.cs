/*
 * Routes queries through a static delegate that is set per closed type T and shared by every
 * instance. It must be assigned, as Reporting.SupplyData does, before QueryResultSet is called.
 */
using System.Collections.Generic;

namespace ECOPES.Engine.WordReporting.Utility
{
    public class Repository<T>
    {
        public static Operation<T> operation { get; set; }

        public object[,] QueryResultSet(string sqlStatement, IList<T> dataSet, out (string, string) status)
        {
            return operation(sqlStatement, dataSet, out status);
        }
    }
}
