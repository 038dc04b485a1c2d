using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// Enumerable.Chunk of newer frameworks, which net48 lacks (RegisterReader reads parameter lists
    /// in chunks).
    /// </summary>
    internal static class EnumerableExtensions
    {
        public static IEnumerable<T[]> Chunk<T>(this IEnumerable<T> source, int size)
        {
            if (size < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            List<T> chunk = new List<T>(size);
            foreach (T item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk.ToArray();
                    chunk.Clear();
                }
            }
            if (chunk.Count > 0)
            {
                yield return chunk.ToArray();
            }
        }
    }
}
