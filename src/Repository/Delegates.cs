using System;
using System.Collections.Generic;

namespace ECOPES.Repository
{
    /// <summary>
    /// The parameters are lazy, so they are only built if the handler reads them.
    /// </summary>
    public delegate object[] Manipulate(RepositoryAgent context, string clause, Lazy<IEnumerable<object>> parameters, Option option);
}
