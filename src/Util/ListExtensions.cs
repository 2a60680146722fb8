using System.Collections.Generic;

namespace JALVIVIK.Util
{
    /// <summary>
    /// Helpers for lists that the game's screens and managers share.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Puts the entries in a random order (Fisher-Yates over UnityEngine.Random, so a seeded
        /// game gives the same order).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
