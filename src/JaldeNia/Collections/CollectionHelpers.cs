using System.Collections.Generic;

namespace JaldeNia.Collections
{
    /// <summary>
    /// Helpers for collections.
    /// </summary>
    internal static class CollectionHelpers
    {
        #region Public static methods

        /// <summary>
        /// Returns the items that are not in <paramref name="existing"/>, each once and in their
        /// order, compared with the comparer of <paramref name="existing"/>.
        /// </summary>
        public static List<T> GetUniqueItems<T>(IEnumerable<T> items, HashSet<T> existing)
        {
            var seen = new HashSet<T>(existing, existing.Comparer);
            var uniqueItems = new List<T>();
            foreach (var item in items)
            {
                if (seen.Add(item))
                    uniqueItems.Add(item);
            }
            return uniqueItems;
        }

        #endregion
    }
}
