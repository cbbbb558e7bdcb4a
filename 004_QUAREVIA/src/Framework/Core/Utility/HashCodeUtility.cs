using System;
using System.Collections;

namespace QUAREVIA.Framework.Core.Utility
{
  /// <summary>
  /// Static class that provides hash code generation algorithms.
  /// </summary>
  public static class HashCodeUtility
  {
    /// <summary>
    /// Default seed value.
    /// </summary>
    public static readonly int SEED = 23;

    /// <summary>
    /// Odd Prime number
    /// </summary>
    private const int ODD_PRIME_NUMBER = 37;


    #region generating hash code of objects
    /// <summary>
    /// Generates a hash code from the passed object.
    /// </summary>
    /// <param name="seed">Seed value.</param>
    /// <param name="obj">Object to generate hash code from.</param>
    /// <returns>Generated hash code.</returns>
    public static int hash(this int seed, object obj)
    {
      // Null still mixes in the seed, so a null at a different position gives a different hash.
      if (obj == null)
        return (ODD_PRIME_NUMBER*seed);

      // Strings are IEnumerable too, so they are hashed character by character and not through
      // string.GetHashCode.
      if (obj is IEnumerable) // then we have an instance of an Array, List, SourceVector, or State, or SortedList.
      {
        // Elements are folded in order, so reordering changes the result; an empty collection
        // returns the seed as it is.
        foreach (object o in (IEnumerable)obj)
          seed = hash(seed, o);
        return seed;
      }

      // The multiply and add are unchecked by default and wrap on overflow; for seed 23 and a hash
      // of 5, the result is 37*23+5 = 856.
      return (ODD_PRIME_NUMBER* seed) + obj.GetHashCode();
    }
    #endregion
  }
}
