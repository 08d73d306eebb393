using System.Collections.Generic;
using System.Linq;

namespace SylaRa.Core.Helper
{
    public static class EnumerableHelper
    {
        /// <summary>
        ///     Compares the contents of two enumerable collections of data.
        ///     After comparison, the following items are returned via the reference parameters of the method:
        ///     added: contains all items that are not contained in the <see cref="self" /> collection
        ///     removed: contains all items that are only contained in the <see cref="self" /> collection
        ///     same: contains all items that are contained in both collections
        /// </summary>
        public static void CompareChanges<T>(
            this IEnumerable<T> self, IEnumerable<T> other, out IEnumerable<T> added, out IEnumerable<T> removed, out IEnumerable<T> same)
        {
            // Items are matched one for one, because Remove drops only the first equal item. For
            // example, self [1,1] and other [1] give same [1] and removed [1].
            var s = new LinkedList<T>(self);
            var a = new LinkedList<T>();
            var r = new LinkedList<T>();

            foreach (T item in other)
            {
                if (s.Remove(item))
                {
                    r.AddLast(item);
                }
                else
                {
                    a.AddLast(item);
                }
            }

            added = a;
            // Whatever in self was never matched by an item of other ends up as removed.
            removed = s;
            same = r;
        }

        public delegate bool IObjectEqualityComparer<in T, in U>(T a, U b);
        /// <summary>
        ///     Compares the contents of two enumerable collections of different types of data.
        ///     After comparison, the following items are returned via the reference parameters of the method:
        ///     added: contains all items that are not contained in the <see cref="self" /> collection
        ///     removed: contains all items that are only contained in the <see cref="self" /> collection
        ///     same: contains all items that are contained in both collections
        ///     Note: the self collection is always the reference collection
        /// </summary>
        public static void CompareChangesEx<T, U>(
            this IEnumerable<T> self, IEnumerable<U> other, IObjectEqualityComparer<T, U> comparer, out IEnumerable<U> added, out IEnumerable<T> removed, out IEnumerable<T> same)
        {
            // Snapshots the inputs, so later changes to the sources do not affect the results.
            var s = self.ToList();
            var o = other.ToList();

            // These three results are deferred queries: the comparer runs again on every
            // enumeration, at O(n*m) cost. Unlike CompareChanges, duplicates are not paired, so
            // self [1,1] and other [1] give same [1,1].
            added = o.Where(b => !s.Any(a => comparer(a, b)));

            removed = s.Where(a => !o.Any(b => comparer(a, b)));

            same = s.Where(a => o.Any(b => comparer(a, b)));
        }
    }
}
