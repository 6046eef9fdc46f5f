using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumerableExtensions
{
  /// <summary>
  /// Shuffles lazily with a fresh Random; two calls in quick succession can share a time-based seed
  /// and give the same order.
  /// </summary>
  public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
  {
    return source.Shuffle(new Random());
  }

  public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
  {
    if (source == null)
    throw new ArgumentNullException("source");
    if (rng == null)
    throw new ArgumentNullException("rng");

    return ShuffleIterator(source, rng);
  }
  /// <summary>
  /// Fisher-Yates variant: each pick comes from the not-yet-yielded tail, so the source is copied
  /// once and left untouched.
  /// </summary>
  private static IEnumerable<T> ShuffleIterator<T>(this IEnumerable<T> source, Random rng)
  {
    var buffer = source.ToList();
    for (int i = 0; i < buffer.Count; i++)
    {
      int j = rng.Next(i, buffer.Count);
      yield return buffer[j];

      // Moves the skipped element into the yielded slot so it stays in the pool for later steps.
      buffer[j] = buffer[i];
    }
  }

  /// <summary>
  /// A random element of the list, default(T) when empty (UtilFunctions.GetRandValue).
  /// </summary>
  public static T GetRandValue<T>(this List<T> list)
  {
    return UtilFunctions.GetRandValue(list);
  }

  /// <summary>
  /// Shuffles the list in place and returns it (UtilFunctions.ShuffleList).
  /// </summary>
  public static List<T> ShuffleList<T>(this List<T> list)
  {
    return UtilFunctions.ShuffleList(list);
  }
}
