/*
 * Computes the MRZ check digit as a weighted sum modulo 10. Digits count as their value and
 * letters A–Z as 10–35, each multiplied by the cycling weights 7, 3, 1; '<' adds 0 but still uses
 * up a weight. Sum and the weight position persist across Update calls, so fields fed in pieces
 * hash like one string.
 */
using System;
using System.Runtime.CompilerServices;
using UaidReader.Extentions;

namespace UaidReader.Core
{
  public class MRZHash
  {
    private long Sum { get; set; }
    static int[] WeightIndicator = new[] { 7, 3, 1 };
    private int IdxWeightIndicator { get; set; }

    /// <summary>
    /// Null or whitespace input is skipped without moving the weight position; lowercase letters or
    /// any other character throw.
    /// </summary>
    public void Update(string str)
    {
      if (!String.IsNullOrWhiteSpace(str))
      {
        foreach (var c in str)
        {
          int value;
          if (IntExtensions.InBetween(c, '0', '9'))
          {
            value = (c - '0');
            value *= MRZHash.WeightIndicator[IdxWeightIndicator++ % (MRZHash.WeightIndicator.Length)];
          }
          else if (IntExtensions.InBetween(c, 'A', 'Z'))
          {
            value = (c - 'A') + 10;
            value *= MRZHash.WeightIndicator[IdxWeightIndicator++ % (MRZHash.WeightIndicator.Length)];
          }
          else if (c == '<')
          {
            value = 0;
            ++IdxWeightIndicator;
          }
          else
          {
            throw new Exception("error char");
          }
          Sum += value;
        }
      }
    }
    /// <summary>
    /// Doesn't reset state, so a second Final keeps adding to the same sum. Example: "520727" gives
    /// 35+6+0+49+6+7 = 103, so the result is '3'.
    /// </summary>
    public char Final(string str = null)
    {
      Update(str);
      return (char)((Sum % 10) + '0');
    }


    public static char Calc(string str)
    {
      return new MRZHash().Final(str);
    }
  }
}
