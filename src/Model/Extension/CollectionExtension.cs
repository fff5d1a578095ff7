/*
 * Small LINQ-style helpers for dropping nulls, numbering items through a setter, appending to
 * lists and wrapping a list as an ObservableCollection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ECOPES.Model.Extension
{
    public static class CollectionExtension
    {
        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> source) where T : class =>
            source.Where(item => item != null);

        /// <summary>
        /// Enumerates source once to assign start, start+1 and so on, then returns source itself,
        /// so a deferred query runs again downstream and the numbers stick only on items that come
        /// back as the same objects.
        /// </summary>
        public static IEnumerable<T> WithSequenceNumber<T>(this IEnumerable<T> source, Action<T, int> setSequence, int start = 1) where T : class
        {
            var sequence = start;
            foreach (var item in source)
            {
                setSequence(item, sequence++);
            }
            return source;
        }

        public static void AddRange<T>(this IList<T> source, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                source.Add(item);
            }
        }

        public static ObservableCollection<T> ToObservable<T>(this IList<T> source) => new(source);
    }
}
