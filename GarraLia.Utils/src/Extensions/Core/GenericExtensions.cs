using System;
using System.Collections.Generic;
using System.Linq;

namespace GarraLia.Utils.Extensions.Core
{
  public static class GenericExtensions
  {
    public static bool In<T>(this T value, params T[] values)
    {
      return values.Contains(value);
    }

    public static bool NotIn<T>(this T value, params T[] values)
    {
      return !values.Contains(value);
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
      foreach (var item in items)
        action(item);
    }
  }
}
