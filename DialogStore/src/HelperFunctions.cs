using System;

namespace DialogStore {
  public class HelperFunctions : IHelperFunctions {
    private static readonly DateTime unix_epoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The date and time are UTC; a date that doesn't exist gives time 0 and 1.
    /// </summary>
    public int DateTimeToUnix (int year, int month, int day, int hour, int minute, int second, out long time) {
      time = 0;
      try {
        time = ToUnixTime (new DateTime (year, month, day, hour, minute, second, DateTimeKind.Utc));
      } catch (ArgumentOutOfRangeException) {
        return 1;
      }
      return 0;
    }

    internal static long ToUnixTime (DateTime utc) {
      return (long) (utc - unix_epoch).TotalSeconds;
    }

    internal static DateTime FromUnixTime (long time) {
      return unix_epoch.AddSeconds (time);
    }
  }
}
