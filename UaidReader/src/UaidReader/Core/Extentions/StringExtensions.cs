/*
 * String helpers for cleaning and joining text fields. TrimEx turns blank input into null, so all
 * the helpers built on it return null instead of empty text. JoinEx drops blank items before
 * joining, Divide splits at the first separator, and ToByteArray parses hex pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UaidReader.Core.Extentions
{
  public static class StringExtensions
  {
    /// <summary>
    /// Null, empty or whitespace gives null; anything else comes back trimmed.
    /// </summary>
    public static string TrimEx(this string self)
    {
      if (String.IsNullOrWhiteSpace(self))
        return null;
      self = self.Trim();
      return !String.IsNullOrWhiteSpace(self) ? self : null;
    }

    public static string JoinEx(this string separator, IEnumerable<string> arr)
    {
      // The filtered sequence is lazy and is enumerated twice below (Count, then FirstOrDefault or
      // Join), so the source must be re-enumerable.
      arr = arr?.Where(s => !String.IsNullOrWhiteSpace(s));
      // A null source counts as 1 and yields null; a single surviving item is returned as is,
      // untrimmed. Zero items join to "", which TrimEx turns into null. Example: "A", "  ", null,
      // "B" with " " gives "A B".
      if ((arr?.Count()).GetValueOrDefault(1) == 1)
        return arr?.FirstOrDefault();
      return String.Join(separator, arr).TrimEx();
    }
    public static string JoinEx(this string separator, params string[] arr) => JoinEx(separator, new List<string>(arr));
    public static string JoinEx(this string[] arr, string separator) => JoinEx(separator, new List<string>(arr));
    public static string JoinEx(this IEnumerable<string> arr, string separator) => JoinEx(separator, arr);

    /// <summary>
    /// Splits at the first occurrence only, so "AB , CD , EF" with "," gives "AB" and "CD , EF".
    /// Blank parts become null, and with no separator the whole trimmed string is first and second
    /// is null.
    /// </summary>
    public static void Divide(this string self, string separator, out string first, out string second)
    {
      int idx = self.IndexOf(separator);
      if (idx == -1)
      {
        first = self.TrimEx();
        second = null;
        return;
      }
      first = self.Substring(0, idx).TrimEx();
      second = self.Substring(idx + separator.Length).TrimEx();
    }

    public static byte[] ToBytes(this string self) => Encoding.UTF8.GetBytes(self);

    /// <summary>
    /// Takes characters at even indexes as two-digit hex: "0A1F" gives {0x0A, 0x1F}. An odd length
    /// makes the last Substring throw.
    /// </summary>
    public static byte[] ToByteArray(this string hex) =>
      Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
  }
}
