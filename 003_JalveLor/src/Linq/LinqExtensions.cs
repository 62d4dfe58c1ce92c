/*
 * Three sequence helpers. The first lazily drops elements whose key has already been seen, keeping
 * the first one for each key. The second removes matching items from an observable collection in
 * place and returns how many it removed. The third copies a sequence into a set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalveLor.Linq;

public static class LinqExtensions
{
    public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
    {
        var seenKeys = new System.Collections.Generic.HashSet<TKey>();
        foreach (var element in source)
        {
            // HashSet.Add returns false for a key already present, so later duplicates are skipped
            // while the first one is yielded.
            if (seenKeys.Add(keySelector(element)))
            {
                yield return element;
            }
        }
    }

    public static int RemoveAll<T>(this ObservableCollection<T> source, Func<T, bool> predicate)
    {
        int count = 0;
        // The matches are copied with ToList first, so removing from the collection does not
        // disturb an enumeration that is still running over it.
        foreach (var item in source.Where(predicate).ToList())
        {
            source.Remove(item);
            count++;
        }
        return count;
    }

    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
    {
        return new HashSet<T>(source);
    }
}
