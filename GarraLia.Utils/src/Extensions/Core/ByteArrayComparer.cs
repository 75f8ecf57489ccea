using System.Collections.Generic;

namespace GarraLia.Utils.Extensions.Core
{
  /// <summary>
  /// Compares byte arrays (hashes) by content, for use as dictionary or set keys.
  /// </summary>
  public class ByteArrayComparer : IEqualityComparer<byte[]>
  {
    public bool Equals(byte[] x, byte[] y)
    {
      if (ReferenceEquals(x, y))
        return true;
      if (x == null || y == null || x.Length != y.Length)
        return false;
      for (var i = 0; i < x.Length; i++)
        if (x[i] != y[i])
          return false;
      return true;
    }

    public int GetHashCode(byte[] obj)
    {
      if (obj == null)
        return 0;
      unchecked
      {
        var hash = 17;
        foreach (var b in obj)
          hash = hash * 31 + b;
        return hash;
      }
    }
  }
}
