/*
 * Holds the records a template section is filled from, along with that section's position among
 * its siblings. It reads their public properties by name through reflection.
 */
using System.Collections.Generic;

namespace ECOPES.Engine.WordReporting.Entity
{
    public class DataSource<T>
        where T : class, new()
    {
        private static readonly System.Type TYPE = typeof(T);

        private readonly T _datum;

        public IList<T> data { get; }

        /// <summary>
        /// Both constructors set data, so datum is the first record of the list.
        /// </summary>
        public T datum => data is null ? _datum : data[0];

        public int index { get; }

        public DataSource(IList<T> data, int index = 0)
        {
            this.data = data;
            this.index = index;
        }

        public DataSource(T datum, int index)
        {
            _datum = datum;
            data = new T[1] { datum };
            this.index = index;
        }

        /// <summary>
        /// Yields null when T has no public property of that name.
        /// </summary>
        public object this[string name] => TYPE.GetProperty(name)?.GetValue(datum);

        public object this[string name, int index] => TYPE.GetProperty(name)?.GetValue(data[index]);
    }
}
