/*
 * Collects the items matching a predicate from a tree, descending through a function that returns
 * each item's children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteria.Common
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<TSource> Map<TSource>(this IEnumerable<TSource> source,
            Func<TSource, bool> selectorFunction,
            Func<TSource, IEnumerable<TSource>> getChildrenFunction)
        {
            var results = source.Where(selectorFunction);
            // The whole tree is walked at call time, but the predicate runs only when the results
            // are enumerated.
            foreach (var item in source)
            {
                var children = getChildrenFunction(item);
                results = results.Concat(children.Map(selectorFunction, getChildrenFunction));
            }

            return results;
        }
    }
}
