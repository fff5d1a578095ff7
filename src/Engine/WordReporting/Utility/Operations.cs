/*
 * Turns an SQL statement and data set into a 2D table with status.
 */
using System.Collections.Generic;

namespace ECOPES.Engine.WordReporting.Utility
{
    public delegate object[,] Operation<P>(string sqlStatement, IList<P> dataSet, out (string code, string message) status);
}
