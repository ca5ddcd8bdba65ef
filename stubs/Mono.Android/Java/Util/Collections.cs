// Stand-in for Java.Util.Collections (Mono.Android): Sort orders a list in place by its elements' natural order.
using System.Collections.Generic;
using System.Linq;

namespace Java.Util
{
    public static class Collections
    {
        public static void Sort<T>(IList<T> list)
        {
            var comparer = typeof(T) == typeof(string) ? (IComparer<T>)System.StringComparer.Ordinal : Comparer<T>.Default;
            var sorted = list.OrderBy(x => x, comparer).ToList();
            for (int i = 0; i < sorted.Count; i++)
                list[i] = sorted[i];
        }
    }
}
