using System;
using System.Collections.Generic;
using System.Text;

namespace GarraLia.Utils.Extensions.Core
{
  public static class ByteArrayExtensions
  {
    /// <summary>
    /// Two uppercase hex digits per byte, no separators: { 0x0A, 0xFF } gives "0AFF".
    /// </summary>
    public static string ToHex(this byte[] bytes)
    {
      if (bytes == null)
        return null;
      var sb = new StringBuilder(bytes.Length * 2);
      foreach (var b in bytes)
        sb.Append(b.ToString("X2"));
      return sb.ToString();
    }

    public static string ToHexString(this byte[] bytes)
    {
      return bytes.ToHex();
    }

    public static string HashToString(this byte[] hash)
    {
      return hash.ToHex();
    }

    /// <summary>
    /// Cuts the array into consecutive pieces of the given length (a run of hashes into single
    /// hashes); the last piece may be shorter.
    /// </summary>
    public static IEnumerable<byte[]> Slice(this byte[] bytes, int length)
    {
      for (var offset = 0; offset < bytes.Length; offset += length)
      {
        var piece = new byte[Math.Min(length, bytes.Length - offset)];
        Buffer.BlockCopy(bytes, offset, piece, 0, piece.Length);
        yield return piece;
      }
    }
  }
}
