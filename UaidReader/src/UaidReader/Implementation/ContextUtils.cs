using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UaidReader.Abstraction;
using UaidReader.Apdu;
using UaidReader.Extensions;

namespace UaidReader.Implementation
{
    public class EFResponse : IDisposable
    {
        public bool IsOk { get; set; }
        public byte[] Data { get; set; }
        public ushort Status { get; set; }
        public void Dispose() { }
    }

    public static class ContextUtils
    {
        /// <summary>
        /// Largest chunk asked for by one READ BINARY.
        /// </summary>
        const int CHUNK_SIZE = 0xDF;

        /// <summary>
        /// Enough for a tag of two bytes and a length of up to four.
        /// </summary>
        const int HEADER_SIZE = 8;

        /// <summary>
        /// Reads the whole TLV of the file; Data is that TLV when IsOk.
        /// </summary>
        public static Task<EFResponse> ReadEFAsync(IApduContext context, int sfi) => ReadTlvAsync(context, sfi, 0);

        /// <summary>
        /// Reads the top-level records of the file one after another until the end of the file.
        /// Null on a failure before the first record.
        /// </summary>
        public static async Task<IEnumerable<byte[]>> ReadEFGroupsAsync(IApduContext context, int sfi)
        {
            var records = new List<byte[]>();
            int offset = 0;
            while (true)
            {
                using (EFResponse record = await ReadTlvAsync(context, offset == 0 ? sfi : -1, offset))
                {
                    if (!record.IsOk)
                    {
                        bool end = record.Status == 0x9000 || record.Status == 0x6282 || record.Status == 0x6B00;
                        return records.Count == 0 && !end ? null : records;
                    }
                    records.Add(record.Data);
                    offset += record.Data.Length;
                }
            }
        }

        /// <summary>
        /// READ BINARY by SFI (sfi &gt;= 0, offset up to 255) or of the current EF (sfi &lt; 0).
        /// </summary>
        static ApduCommand ReadBinary(int sfi, int offset, int length)
        {
            return sfi >= 0
                ? new ApduCommand(0x00, 0xB0, (byte)(0x80 | sfi), (byte)offset, null, (byte)length)
                : new ApduCommand(0x00, 0xB0, (byte)(offset >> 8), (byte)offset, null, (byte)length);
        }

        static async Task<EFResponse> ReadTlvAsync(IApduContext context, int sfi, int offset)
        {
            ApduResponse response = await context.TransmitAsync(ReadBinary(sfi, offset, HEADER_SIZE));
            var result = new EFResponse { Status = response.Status };
            byte[] data = response.Data;
            if (!(response.IsOk || response.Status == 0x6282) || data == null || data[0] == 0x00 || data[0] == 0xFF)
            {
                return result;
            }

            int position = 0, length = 0, tag = 0, @class = 0;
            if (!Asn1.Utils.GetObject(data, ref position, ref length, ref tag, ref @class))
            {
                return result;
            }

            int total = position + length;
            while (data.Length < total)
            {
                response = await context.TransmitAsync(ReadBinary(-1, offset + data.Length, Math.Min(CHUNK_SIZE, total - data.Length)));
                result.Status = response.Status;
                if (!(response.IsOk || response.Status == 0x6282) || response.RespLength == 0)
                {
                    return result;
                }
                data = data.ConcatArray(response.Data);
            }

            result.Data = data.TakeArray(0, total);
            result.IsOk = true;
            return result;
        }
    }
}
