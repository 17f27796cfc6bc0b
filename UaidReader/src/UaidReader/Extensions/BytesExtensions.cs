/*
 * Byte-array helpers for padding or trimming to a length, slicing, concatenating, adjusting parity
 * and hex formatting. The copying helpers return new arrays, and ParityCorrection changes its
 * input in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UaidReader.Common;

namespace UaidReader.Extensions
{
    public static class BytesExtensions
    {
        public static byte[] AlingArray(this byte[] self, int Length, bool isEnd = false)
        {
            byte[] result = new byte[Length];
            // With isEnd the copy is right-aligned: {1,2,3} to length 5 gives {0,0,1,2,3}, and to
            // length 2 gives {2,3}. Without it, bytes are kept from the start and zeros pad the
            // end, so length 2 gives {1,2}.
            if (isEnd) Buffer.BlockCopy(self, Math.Max(0, self.Length - Length), result, Math.Max(0, Length - self.Length), Math.Min(self.Length, Length));
            else Buffer.BlockCopy(self, 0, result, 0, Math.Min(self.Length, Length));
            return result;
        }

        public static byte[] TakeArray(this byte[] self, int Offset, int Length)
        {
            byte[] result = new byte[Length];
            Buffer.BlockCopy(self, Offset, result, 0, Length);
            return result;
        }
        public static byte[] ConcatArray(this byte[] self, params byte[][] arrays)
        {
            // Null entries are skipped, but self itself must not be null.
            IEnumerable<byte[]> nonNull = arrays.Where(x => x != null);
            byte[] ret = new byte[nonNull.Select(x => x.Length).Sum() + self.Length];
            Buffer.BlockCopy(self, 0, ret, 0, self.Length);
            int posDst = self.Length;
            foreach (byte[] a in nonNull)
            {
                Buffer.BlockCopy(a, 0, ret, posDst, a.Length);
                posDst += a.Length;
            }
            return ret;
        }

        public static void ParityCorrection(this byte[] self)
        {
            for (int i=0; i<self.Length; i++)
            {
                // When BitCnt returns an even value, bit 0 is toggled: 0x03 becomes 0x02 and 0x00
                // becomes 0x01.
                if (ConvertInt.BitCnt(self[i]) % 2 == 0)
                {
                    if ((self[i] & 1) == 1) self[i]--;
                    else self[i]++;
                }
            }
        }
        /// <summary>
        /// HEX
        /// </summary>        
        public static string ToHex(this byte[] self)
        {
            if (self == null) throw new ArgumentNullException("self");
            // Writes two uppercase digits per byte; an empty array gives an empty string.
            return string.Join(string.Empty, self.Select(x => x.ToString("X2")));
        }
    }
}
