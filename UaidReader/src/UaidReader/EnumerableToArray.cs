/*
 * Copies the items of an untyped sequence that are of type T into a new array, dropping nulls and
 * other types; for example, it turns a BitArray into bool[].
 */
namespace UaidReader
{
    using System.Collections;
    using System.Collections.Generic;

    public static class EnumerableToArray
    {
        public static T[] ToArray<T>(this IEnumerable self)
        {
            var result = new List<T>();
            foreach (var item in self)
            {
                if (item is T)
                {
                    result.Add((T)item);
                }
            }
            return result.ToArray();
        }
    }
}
