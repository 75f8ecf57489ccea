using System;

namespace GarraLia.Utils.Extensions.Core
{
  public static class TimeExtensions
  {
    private static readonly DateTime JavaEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Whether a time of day lies in [start, end], bounds included. A window whose end is before
    /// its start runs over midnight: 22:00-06:00 holds 23:00 and 05:00.
    /// </summary>
    public static bool IsInRange(this TimeSpan time, TimeSpan start, TimeSpan end)
    {
      if (start <= end)
        return time >= start && time <= end;
      return time >= start || time <= end;
    }

    public static bool IsOutOfRange(this TimeSpan time, TimeSpan start, TimeSpan end)
    {
      return !time.IsInRange(start, end);
    }

    /// <summary>
    /// The time of day in the current culture's short time format.
    /// </summary>
    public static string ToTimeOfDayString(this TimeSpan time)
    {
      return DateTime.Today.Add(time).ToShortTimeString();
    }

    /// <summary>
    /// Milliseconds since 1970-01-01 UTC (Java's time stamps), as local time.
    /// </summary>
    public static DateTime FromJavaMilliseconds(this long milliseconds)
    {
      return JavaEpoch.AddMilliseconds(milliseconds).ToLocalTime();
    }

    /// <summary>
    /// Milliseconds since 1970-01-01 UTC; an unspecified kind counts as local time.
    /// </summary>
    public static long ToJavaMilliseconds(this DateTime dateTime)
    {
      return (long)(dateTime.ToUniversalTime() - JavaEpoch).TotalMilliseconds;
    }
  }
}
