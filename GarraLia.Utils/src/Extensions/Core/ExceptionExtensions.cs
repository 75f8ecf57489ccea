using System;

namespace GarraLia.Utils.Extensions.Core
{
  public static class ExceptionExtensions
  {
    /// <summary>
    /// True when the exception or any exception inside it (inner exceptions, the inner
    /// exceptions of an AggregateException) is a T.
    /// </summary>
    public static bool IsCausedBy<T>(this Exception exception) where T : Exception
    {
      if (exception == null)
        return false;
      if (exception is T)
        return true;
      var aggregate = exception as AggregateException;
      if (aggregate != null)
      {
        foreach (var inner in aggregate.InnerExceptions)
          if (inner.IsCausedBy<T>())
            return true;
        return false;
      }
      return exception.InnerException.IsCausedBy<T>();
    }

    /// <summary>
    /// Type, message and stack trace of the exception and of its inner exceptions.
    /// </summary>
    public static string FormatDetails(this Exception exception)
    {
      return exception.ToString();
    }
  }
}
