/*
 * Wraps rows of Basic that repository commands return, and exposes the first element and the list
 * of int values.
 */
using ECOPES.Entity;
using ECOPES.Record.Common;
using ECOPES.Repository;
using System.Collections.Generic;
using System.Linq;

namespace ECOPES.Model.Utility;

public class BasicModel : IBaseModel<Basic, BasicModel>
{
    public Basic[] data { get; private set; }

    /// <summary>
    /// Yields default when no data has been supplied, and throws if more than one element is
    /// present.
    /// </summary>
    public Basic datum => data?.SingleOrDefault() ?? default;

    /// <summary>
    /// Throws if SupplyData has not been called, since data is then null.
    /// </summary>
    public IEnumerable<int> intValues => data.Select(d => d.intValue);

    public BasicModel SupplyData(IEnumerable<object> data)
    {
        this.data = data.Cast<Basic>().ToArray();
        return this;
    }
}
