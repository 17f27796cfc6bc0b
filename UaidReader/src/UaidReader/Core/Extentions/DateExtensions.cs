/*
 * Date helpers for display and parsing. ToFormat writes "dd MM yyyy", and DateTime.MinValue or a
 * null nullable gives "00 00 0000". ToDateTime parses an exact format in invariant culture and
 * returns null on failure; ToDateTimeOrDefault swaps that null for a given default.
 */
using System;
using System.Globalization;
using UaidReader.Core;

namespace UaidReader.Core.Extentions
{
  public static class DateExtensions
  {
    public static string ToFormat(this DateTime self)=>self != DateTime.MinValue ? self.ToString("dd MM yyyy") : "00 00 0000";
    public static string ToFormat(this DateTime? self) => ToFormat(self.GetValueOrDefault());

    public static DateTime? ToDateTime(this string self, string format)
    {
      // Example: "12 03 1985" with format "dd MM yyyy" gives 12 March 1985, while "1985-03-12"
      // gives null.
      if (DateTime.TryParseExact(self, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
        return dt;
      else
        return null;
    }
    public static DateTime ToDateTimeOrDefault(this string self, string format, DateTime Default) => (self.ToDateTime(format)).GetValueOrDefault(Default);
    /// <summary>
    /// Both bounds are inclusive, so a date equal to start or end counts as between.
    /// </summary>
    public static bool Between(this DateTime self, DateTime start, DateTime end) => self >= start && self <= end;
  }
}
