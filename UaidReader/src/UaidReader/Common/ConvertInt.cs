/*
 * Bit helpers: LoByte and HiByte take bits 0–7 and 8–15 of an int (0x1234 gives 0x34 and 0x12;
 * higher bits are dropped).
 */
using UaidReader.Extentions;

namespace UaidReader.Common
{
  public static class ConvertInt
  {
    public static byte LoByte(this int source) => (byte)(source & 0x000000FF);
    public static byte HiByte(this int source) => (byte)((source >> 8) & 0x000000FF);

    public static byte BitCnt(this byte source)
    {
      // Counts set bits by summing pairs, then pairs of pairs, then nibbles: 0xB7 becomes 0x66,
      // then 0x33, then 3+3 = 6.
      source = (byte)(((source & 0xAA) >> 1) + (source & 0x55));
      source = (byte)(((source & 0xCC) >> 2) + (source & 0x33));
      source = (byte)(((source & 0xF0) >> 4) + (source & 0xF));
      return source;
    }
  }
}
