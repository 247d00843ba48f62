/*
 * Null-or-empty checks for sequences and collections; a null argument counts as empty, and
 * collections are answered from Count without enumerating.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelreBex.MiscUtilsXamarin
{
    public static class CollectionUtils
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
            {
                return true;
            }
            var collection = enumerable as ICollection<T>;
            if (collection != null)
            {
                return collection.Count < 1;
            }
            // Other sequences go through Any, which reads at most one element.
            return !enumerable.Any();
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            if (collection == null)
            {
                return true;
            }
            return collection.Count < 1;
        }
    }
}
