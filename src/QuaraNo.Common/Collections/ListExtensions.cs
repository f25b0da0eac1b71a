using System.Collections.Generic;

namespace QuaraNo.Common.Collections
{
    public static class ListExtensions
    {
        /// <summary>
        /// Removes the first item of the list and returns it, or default when the list is empty.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static T PopFirstOrDefault<T>(this List<T> list)
        {
            // An empty list gives default(T), which cannot be told apart from a stored null or
            // zero.
            if (list.Count == 0)
                return default;

            var item = list[0];
            // RemoveAt(0) shifts every remaining item down, so each call costs time in proportion
            // to the list length.
            list.RemoveAt(0);
            return item;
        }
    }
}
