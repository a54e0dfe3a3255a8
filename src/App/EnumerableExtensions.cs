/*
 * Adds loop helpers that run an action over each item of a sequence or dictionary, either at once
 * or, for ForEachLazy, deferred until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    internal static class EnumerableExtensions
    {
        // Расширение для IEnumerable<T>
        public static void ForEachItem<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T obj in items)
                action(obj);
        }

        // Расширение для IDictionary<TKey, TValue>
        public static void ForEachEntry<TKey, TValue>(
          this IDictionary<TKey, TValue> items,
          Action<KeyValuePair<TKey, TValue>> action)
        {
            foreach (KeyValuePair<TKey, TValue> keyValuePair in items)
                action(keyValuePair);
        }

        /// <summary>
        /// Runs the action on each item in order, then returns a new list holding the same items.
        /// </summary>
        internal static List<T> ForEachToList<T>(
          this IEnumerable<T> items,
          Action<T> action)
        {
            List<T> objList = new List<T>();
            foreach (T obj in items)
            {
                action(obj);
                objList.Add(obj);
            }
            return objList;
        }

        /// <summary>
        /// Nothing runs until the returned sequence is enumerated, and the action runs again on
        /// every enumeration.
        /// </summary>
        internal static IEnumerable<T> ForEachLazy<T>(
          this IEnumerable<T> items,
          Action<T> action)
        {
            return items.Select(x =>
            {
                action(x);
                return x;
            });
        }
    }
}
