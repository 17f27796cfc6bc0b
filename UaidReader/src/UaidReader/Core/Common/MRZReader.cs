/*
 * StringReader helpers that read a fixed count of characters, used for slicing MRZ text.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace UaidReader.Core.Common
{
  public static class MRZReader
  {
    public static string Read(this StringReader reader, int count)
    {
      char[] buff = new char[count];
      // The result is always count characters long; if the text runs out, the remaining positions
      // stay '\0'.
      reader.Read(buff, 0, count);
      return new string(buff);
    }

    public async static Task<string> ReadAsync(this StringReader reader, int count)
    {
      char[] buff = new char[count];
      await reader.ReadAsync(buff, 0, count);
      return new string(buff);
    }
  }
}
