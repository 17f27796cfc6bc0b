/*
 * Models a smart-card APDU command made of the header bytes CLA, INS, P1 and P2, optional data and
 * an optional Le. It can be built from fields or parsed from a raw buffer. GetBytes serializes it
 * back and picks short or extended length encoding from the data size, and ToString gives a hex
 * dump. Lc is never stored; it is derived from Data, so changing Data is what changes Lc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UaidReader.Apdu
{
    public class ApduCommand
    {
        /// <summary>
        /// Минимальная длина запроса
        /// </summary>
        public const int APDU_MIN_LENGTH = 4;
        public const int APDU_OFFSET_CLA = 0;
        public const int APDU_OFFSET_INS = 1;
        public const int APDU_OFFSET_P1 = 2;
        public const int APDU_OFFSET_P2 = 3;
        public const int APDU_OFFSET_LC = 4;
        public byte[] Data { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public ApduCommand()
        {

        }
        /// <summary>
        /// Ctor
        /// </summary>
        public ApduCommand(byte[] buffer)
        {
            // Fewer than four bytes cannot hold the header, so construction fails with a plain
            // Exception.
            if (buffer == null || buffer.Length < APDU_MIN_LENGTH)
            {
                throw new Exception("E_APDU_COMMAND");
            }

            Cla = buffer[APDU_OFFSET_CLA];
            Ins = buffer[APDU_OFFSET_INS];
            P1 = buffer[APDU_OFFSET_P1];
            P2 = buffer[APDU_OFFSET_P2];

            //Case 2 - заголовок и Le
            if (buffer.Length == 5)
            {
                // A five-byte buffer is the header plus one trailing Le byte; Data stays null and
                // Lc reads 0.
                Le = buffer.Last();
            }
            //Case 4
            if (buffer.Length > 5)
            {
                // Lc is read here as a single byte. Take stops at the buffer end, so a short
                // buffer yields fewer data bytes than lc. Example: 00 A4 02 0C 02 01 1E gives
                // lc=2, Data=01 1E and leOffset=7; the buffer has seven bytes, so no Le is set.
                int lc = buffer[APDU_OFFSET_LC];
                Data = buffer.Skip(5).Take(lc).ToArray();

                int leOffset = 5 + lc;

                if (buffer.Length > leOffset)
                {
                    Le = buffer[leOffset];
                }
            }
        }
        /// <summary>
        /// Ctor
        /// </summary>
        public ApduCommand(
            byte bCla,
            byte bIns,
            byte bP1,
            byte bP2,
            byte[] baData,
            byte? bLe = null)
        {
            Cla = bCla;
            Ins = bIns;
            P1 = bP1;
            P2 = bP2;
            Data = baData;
            //Le может отсутствовать и тогда не включается в массив байт
            Le = bLe;
        }
        public byte Cla { get; set; }
        public byte Ins { get; set; }
        public byte P1 { get; set; }
        public byte P2 { get; set; }
        public short Lc => (short)(Data != null ? Data.Length : 0);
        public byte? Le { get; set; }
        /// <summary>
        /// Переводит запрос в массив байт
        /// </summary>
        public byte[] GetBytes()
        {
            List<byte> buff = new List<byte>(new[] { Cla, Ins, P1, P2 });
            // Data longer than 255 bytes switches to extended length: a zero byte, then Lc as two
            // bytes. The same zero-byte prefix is also added before Le below.
            bool withExtLength = Lc > 0xFF;

            if (Lc > 0)
            {
                if (withExtLength)
                {
                    buff.Add((byte)0);
                    // BitConverter yields the host's byte order, and reversing gives big-endian on
                    // a little-endian host. For example, Lc=300 (0x012C) writes 00 01 2C.
                    buff.AddRange(BitConverter.GetBytes(Lc).Reverse());
                }
                else
                {
                    buff.Add((byte)Lc);
                }

                buff.AddRange(Data);
            }

            // A null Le omits the field entirely, while Le=0 still writes one byte.
            if (Le != null)
            {
                if (withExtLength)
                {
                    buff.Add((byte)0);
                }

                buff.Add(Le.Value);
            }

            return buff.ToArray();
        }
        public override string ToString()
        {
            string sData = null;
            if (Lc > 0)
            {
                StringBuilder sbData = new StringBuilder(Lc * 2);
                foreach (byte bByte in Data)
                {
                    sbData.AppendFormat("{0:X02}", bByte);
                }
                sData = "Data=" + sbData;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Class={0:X02} Ins={1:X02} P1={2:X02} P2={3:X02} Lc={4:X02} ", Cla, Ins, P1, P2, Lc);
            sb.Append(sData);
            if (Le != null)
            {
                sb.AppendFormat(" Le={0:X02} ", Le.Value);
            }
            return sb.ToString();
        }
    }
}
