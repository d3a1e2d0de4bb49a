/*
 * List helpers for random picks and for bulk adding or removing that skip null items; AddNewOnly
 * also skips items equal to one already in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ListExtention
{
    /// <summary>
    /// The list must not be empty: Random.Range(0, 0) returns 0, and indexing an empty list throws.
    /// </summary>
    public static T GetRandomValue<T>(this List<T> list)
    {
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Collects the items the selector accepts into a new list and picks one at random; with no
    /// matches it returns default(T).
    /// </summary>
    public static T GetRandomValue<T>(this List<T> list, Func<T, bool> selector)
    {
        List<T> array = new List<T>();

        foreach(var item in list.ToArray())
        {
            if (selector.Invoke(item))
            {
                array.Add(item);
            }
        }

        if(array.Count == 0)
            return default(T);

        return array[UnityEngine.Random.Range(0, array.Count())];
    }

    public static void AddValues<T>(this List<T> list, IEnumerable<T> collection)
    {
        foreach(var col in collection)
        {
            if(col != null)
              list.Add(col);
        }
    }

    public static void AddNewOnly<T>(this List<T> list, IEnumerable<T> collection)
    {
        foreach (var col in collection)
        {
            if (col != null && !list.Contains(col))
                list.Add(col);
        }
    }

    /// <summary>
    /// Removes one equal item per entry in collection, so a value stored twice in the list loses
    /// only one copy.
    /// </summary>
    public static void RemoveValues<T>(this List<T> list, IEnumerable<T> collection)
    {
        foreach (var col in collection)
        {
            if (col != null)
                list.Remove(col);
        }
    }

    public static void AddNewOnly<T>(this List<T> list, T item)
    {
        if (item != null && !list.Contains(item))
            list.Add(item);
    }
}
