/*
 * Reads and writes BER-style tag and length headers in byte arrays. GetObject decodes the tag
 * bytes and then calls GetLength, and it moves the caller's offset to the first content byte only
 * when both succeed; SkipTag and Asn1.BSI.Utils.ParceCVCertId rely on that. EncLength builds the
 * length bytes that AddTag puts between the tag and the content.
 */
namespace Asn1
{
    using System.Collections.Generic;
    using System.Linq;
    using UaidReader;
    using UaidReader.Extensions;
    public static class Utils
    {
        private const int V_ASN1_CONSTRUCTED = 0x20;
        private const int V_ASN1_PRIVATE = 0xc0;
        private const int V_ASN1_PRIMITIVE_TAG = 0x1f;
        public static bool GetObject(byte[] buffer, ref int pOffset, ref int pLength, ref int pTag, ref int pClass)
        {
            // On failure pOffset is unchanged, though pClass, pTag and pLength may already be
            // overwritten.
            if (buffer.Length <= pOffset)
            {
                return false;
            }

            var offset = pOffset;
            var ch = buffer[offset];

            // The class is the top two bits and the tag number the low five; bit 0x20 reaches
            // neither output. For 7F 21 the class is 1, and the tag, read below, is 33, the tag
            // CVCert is marked with.
            pClass = (ch & V_ASN1_PRIVATE) >> 6;

            if ((pTag = (ch & V_ASN1_PRIMITIVE_TAG)) == V_ASN1_PRIMITIVE_TAG)
            {   // TAG > 30
                // Each extra tag byte adds seven bits while its high bit is set, so 5F 20 gives
                // tag 32.
                pTag = 0;
                do
                {
                    offset++;
                    if (offset >= buffer.Length)
                    {
                        return false;
                    }

                    pTag = (pTag << 7);
                    pTag |= buffer[offset] & 0x7F;
                }
                while ((buffer[offset] & 0x80) > 0);
                offset++;
                if (offset >= buffer.Length)
                {
                    return false;
                }
            }
            else
            { // TAG <= 30
                offset++;
                if (offset >= buffer.Length)
                {
                    return false;
                }
            }

            if (!GetLength(buffer, ref offset, ref pLength))
            {
                return false;
            }

            pOffset = offset;
            return true;
        }

        public static bool GetLength(byte[] buffer, ref int pOffset, ref int pLength)
        {
            if (buffer.Length <= pOffset)
            {
                return false;
            }

            var offset = pOffset;
            pLength = 0;

            // One Byte Length
            var ch = buffer[offset];
            offset++;
            // Each step needs another byte after the one just read, so success means at least one
            // byte follows the length bytes.
            if (offset >= buffer.Length)
            {
                return false;
            }

            // With the high bit set, the low seven bits count the big-endian length bytes, so 82
            // 01 00 gives 256; otherwise the byte itself is the length.
            if ((ch & 0x80) > 0)
            {
                // Multiple Bytes Length
                for (var i = (ch & 0x7f); i > 0; i--)
                {
                    pLength = (pLength << 8);
                    pLength = (pLength | buffer[offset]);
                    offset++;
                    if (offset >= buffer.Length)
                    {
                        return false;
                    }
                }
            }
            else
            {    // One Byte Length
                pLength = ch;
            }

            pOffset = offset;
            return true;
        }

        public static byte[] EncLength(int value)
        {
            // Values up to 127 fit in one byte. Larger values are split low byte first, get 0x80
            // plus the byte count appended, and are then reversed, so 300 gives 82 01 2C.
            if (value <= 0x7f)
            {
                return new[] { (byte)value };
            }

            var result = new List<byte>();
            for (var i = value; i > 0; i >>= 8)
            {
                result.Add((byte)(i & 0xff));
            }

            result.Add((byte)(result.Count | 0x80));

            result.Reverse();

            return result.ToArray();
        }

        public static byte[] _ArrayTake(byte[] buffer, int Offset, int Length)
        {
            var result = new byte[Length];
            System.Buffer.BlockCopy(buffer, Offset, result, 0, Length);
            return result;
        }

        /// <summary>
        /// Returns the content of the first element without its header, or null if no header
        /// parses; bytes after that element are ignored.
        /// </summary>
        public static byte[] SkipTag(byte[] buffer)
        {
            var offset = 0;
            var length = 0;
            int tag = 0, @class = 0;
            if (GetObject(buffer, ref offset, ref length, ref tag, ref @class))
            {
                return _ArrayTake(buffer, offset, length);
            }

            return null;
        }

        public static byte[] AddTag(byte[] tag, byte[] buffer)
        {
            return tag.ConcatArray(EncLength(buffer.Length), buffer);
        }

        /// <summary>
        /// Builds the same layout for a one-byte tag: tag 04 with two content bytes gives 04 02
        /// followed by the content.
        /// </summary>
        public static byte[] AddTag(byte tag, byte[] buffer)
        {
            var hdr = EncLength(buffer.Length);
            var ret = new byte[1 + hdr.Length + buffer.Length];

            ret[0] = tag;
            System.Buffer.BlockCopy(hdr, 0, ret, 1, hdr.Length);
            System.Buffer.BlockCopy(buffer, 0, ret, 1 + hdr.Length, buffer.Length);

            return ret;
        }
    }
}
