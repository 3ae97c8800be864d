/*
 * Small helpers: Unix milliseconds, ordinal case-insensitive string comparison, in-place shuffles,
 * getting or adding a component, list printing, a scene check and searches below a transform.
 */
using System;
using System.Collections.Generic;

namespace QuateVia
{
    public static class Extensions
    {
        /// <summary>
        /// Unix epoch in UTC. UnixTimeStampMilliSeconds converts the time to UTC first, so a local
        /// time and its UTC equivalent give the same count.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long UnixTimeStampMilliSeconds(this DateTime time)
        {
            return (long)(time.ToUniversalTime() - epoch).TotalMilliseconds;
        }

        public static bool EqualsIgnoreCase(this string text, string other)
        {
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shuffles the list in place with Unity's random numbers.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            // Fisher–Yates shuffle: walks from the last index down and swaps each item with one at
            // an index from 0 to i inclusive, since the int Range excludes its maximum. Lists of 0
            // or 1 items are left unchanged.
            for (int i = list.Count - 1; i > 0; i--)
                Swap(list, i, UnityEngine.Random.Range(0, i + 1));
        }

        /// <summary>
        /// Same shuffle with the given System.Random, so a seeded generator repeats its order;
        /// Next(i + 1) also yields 0 to i.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
                Swap(list, i, random.Next(i + 1));
        }

        public static T AddOrGetComponent<T>(this UnityEngine.GameObject gameObject) where T : UnityEngine.Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        private static void Swap<T>(IList<T> list, int i, int j)
        {
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }

        public static string ListToString<T>(this IList<T> list)
        {
            // A null list gives "null" and an empty one "[]", while [1, 2] gives "[1, 2]" from
            // each item's ToString.
            return list == null ? "null" : "[" + string.Join(", ", list) + "]";
        }

        public static void PrintList<T>(this IList<T> list)
        {
            UnityEngine.Debug.Log(list.ListToString());
        }

        public static bool IsValidAndLoaded(this UnityEngine.SceneManagement.Scene scene)
        {
            return scene.IsValid() && scene.isLoaded;
        }

        /// <summary>
        /// The first transform named so below this one, searched depth first; null when there is none.
        /// </summary>
        public static UnityEngine.Transform FindTransformInChildren(this UnityEngine.Transform transform, string name)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                UnityEngine.Transform child = transform.GetChild(i);
                // The starting transform itself is not checked. Each child is tested before its
                // own children, so a match deep under an earlier child wins over a later sibling.
                UnityEngine.Transform found = child.name == name ? child : child.FindTransformInChildren(name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The first component of the type on the object or below it, inactive ones included.
        /// </summary>
        public static T GetComponentInChildrenRecursive<T>(this UnityEngine.GameObject gameObject) where T : UnityEngine.Component
        {
            T[] found = gameObject.GetComponentsInChildren<T>(true);
            return found.Length > 0 ? found[0] : null;
        }
    }
}
