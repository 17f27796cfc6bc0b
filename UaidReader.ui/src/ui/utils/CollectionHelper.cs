/*
 * Returns the first element of type T in a non-generic collection, or default when there is none.
 */
using System.Collections;
using System.Linq;

namespace UaidReader.ui.utils
{
    public static class CollectionHelper
    {
        public static T FirstOfType<T>(this ICollection source)
        {
            return source.OfType<T>().FirstOrDefault();
        }
    }
}
