/*
 * Self-typed model contract: SupplyData returns M, the implementing type, so calls can chain.
 */
using System.Collections.Generic;

namespace ECOPES.Model
{
    internal interface IBaseModel<T, M> where M : IBaseModel<T, M>
    {
        T[] data { get; }
        T datum { get; }

        M SupplyData(IEnumerable<object> data);
    }
}
