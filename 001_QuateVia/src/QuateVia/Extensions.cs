using System;
using System.Collections.Generic;

namespace QuateVia
{
    public static class Extensions
    {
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
            for (int i = list.Count - 1; i > 0; i--)
                Swap(list, i, UnityEngine.Random.Range(0, i + 1));
        }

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
    }
}
