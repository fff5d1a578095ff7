/*
 * Compares object arrays element by element so they can serve as dictionary or Distinct keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace ECOPES.Engine.WordReporting.Utility
{
    public class PrimitiveObjectArrayComparer : IEqualityComparer<object[]>
    {
        public static PrimitiveObjectArrayComparer Instance { get; } = new PrimitiveObjectArrayComparer();

        public bool Equals(object[] x, object[] y) => x.SequenceEqual(y);
        /// <summary>
        /// Uses 17/31 hash mixing, with null elements counted as 0. For example, {1, 2} gives
        /// (17*31+1)*31+2 = 16370.
        /// </summary>
        public int GetHashCode(object[] objects)
        {
            if (objects == null) return 0;
            int hash = 17;
            foreach (var element in objects)
                hash = hash * 31 + (element?.GetHashCode() ?? 0);
            return hash;
        }
    }
}
