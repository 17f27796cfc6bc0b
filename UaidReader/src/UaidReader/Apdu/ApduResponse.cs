/*
 * Splits a card response into a payload and the two trailing status bytes SW1 and SW2, or takes
 * them as separate arguments. Status packs them into one 16-bit value, IsOk tests for 0x9000, and
 * ToString prints the status and then the data in hex.
 */
using System.Linq;
using System.Text;

namespace UaidReader.Apdu
{
    public class ApduResponse
    {
        internal const int SW_LENGTH = 2;

        public byte[] Data { get; protected set; }

        public byte SW1 { get; private set; }
        public byte SW2 { get; private set; }
        public bool IsOk => SW1 == 0x90 && SW2 == 0;

        /// <summary>
        /// Ctor
        /// </summary>
        public ApduResponse(byte[] inData)
        {
            // Null or one-byte input leaves Data null and both status bytes at 0, so Status reads
            // 0 and IsOk is false.
            if (inData != null && inData.Length >= SW_LENGTH)
            {
                if (inData.Length > SW_LENGTH)
                {
                    // Exactly two bytes means status only, and Data stays null.
                    Data = inData.Take(inData.Length - SW_LENGTH).ToArray();
                }
                SW1 = inData[inData.Length - SW_LENGTH];
                SW2 = inData[inData.Length - 1];
            }
        }
        /// <summary>
        /// Ctor
        /// </summary>
        public ApduResponse(byte[] inData, byte sw1, byte sw2)
        {
            Data = inData;
            SW1 = sw1;
            SW2 = sw2;
        }
        /// <summary>
        /// Ctor
        /// </summary>
        public ApduResponse(byte[] inData, byte[] status)
        {
            Data = inData;
            // A status array of any length other than two is ignored and leaves SW1 and SW2 at 0.
            if (status.Length == SW_LENGTH)
            {
                SW1 = status[0];
                SW2 = status[1];
            }
        }
        /// <summary>
        /// SW1 is the high byte, so SW1=0x63 and SW2=0xC2 give 0x63C2.
        /// </summary>
        public ushort Status { get => (ushort)((SW1 << 8) | (SW2 << 0)); }
        /// <summary>
        /// Возвращает длину полезного пакета данных, 
        /// который может содержать как успешный, так и неуспешный ответ
        /// </summary>
        public int RespLength => Data?.Length ?? 0;

        public override string ToString()
        {
            var result = string.Format("SW={0:X04}", Status);
            if (RespLength > 0)
            {
                var responseData = new StringBuilder(RespLength * 2);
                foreach (var @byte in Data)
                    responseData.AppendFormat("{0:X02}", @byte);
                result += " Data=" + responseData;
            }
            return result;
        }
    }
}
