// Stand-in for the card reader device (the GS.SCard PC/SC wrapper is not served): the WinSCard calls
// the reader program makes, answered by the one virtual reader (VirtualReader) and its virtual chip.
using System;
using System.Text;
using GS.SCard.Consts;

namespace GS.SCard
{
    public static class WinSCardAPIWrapper
    {
        const uint SCARD_STATE_CHANGED = 0x2, SCARD_STATE_EMPTY = 0x10, SCARD_STATE_PRESENT = 0x20;

        public static int SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out ContextHandle phContext)
        {
            phContext = new ContextHandle();
            return WinErrors.SCARD_S_SUCCESS;
        }

        // Multi-string of reader names, each ending in NUL, plus a final NUL; a null buffer asks for the length.
        public static int SCardListReaders(ContextHandle hContext, string mszGroups, byte[] mszReaders, ref int pcchReaders)
        {
            if (!VirtualReader.ReaderPresent) return WinErrors.SCARD_E_NO_READERS_AVAILABLE;
            byte[] list = Encoding.UTF8.GetBytes(VirtualReader.ReaderName + "\0\0");
            if (mszReaders != null)
            {
                if (mszReaders.Length < list.Length) return WinErrors.SCARD_E_INSUFFICIENT_BUFFER;
                Buffer.BlockCopy(list, 0, mszReaders, 0, list.Length);
            }
            pcchReaders = list.Length;
            return WinErrors.SCARD_S_SUCCESS;
        }

        /// <summary>
        /// dwTimeout is ignored and the answer comes at once, whereas WinSCard blocks until a
        /// reader state differs from the one passed in or the timeout runs out.
        /// </summary>
        public static int SCardGetStatusChange(ContextHandle hContext, int dwTimeout, SCARD_READERSTATE[] rgReaderStates, int cReaders)
        {
            for (int i = 0; i < cReaders; i++)
            {
                if (!VirtualReader.ReaderPresent || rgReaderStates[i].m_szReader != VirtualReader.ReaderName)
                    return WinErrors.SCARD_E_UNKNOWN_READER;
                uint state = VirtualReader.CardPresent ? SCARD_STATE_PRESENT : SCARD_STATE_EMPTY;
                if (state != (rgReaderStates[i].m_dwCurrentState & 0x30u)) state |= SCARD_STATE_CHANGED;
                rgReaderStates[i].m_dwEventState = state;
            }
            return WinErrors.SCARD_S_SUCCESS;
        }

        public static int SCardConnect(ContextHandle hContext, string szReader, uint dwShareMode, uint dwPreferredProtocols, out CardHandle phCard, out uint pdwActiveProtocol)
        {
            phCard = null;
            pdwActiveProtocol = 0;
            if (!VirtualReader.ReaderPresent || szReader != VirtualReader.ReaderName) return WinErrors.SCARD_E_UNKNOWN_READER;
            var session = VirtualReader.Open();
            if (session == null) return WinErrors.SCARD_E_NO_SMARTCARD;
            phCard = new CardHandle { Session = session };
            // T1 is always reported as the active protocol, whatever dwPreferredProtocols asks
            // for, while WinSCard negotiates from the requested set.
            pdwActiveProtocol = 2;
            return WinErrors.SCARD_S_SUCCESS;
        }

        public static int SCardReconnect(CardHandle hCard, uint dwShareMode, uint dwPreferredProtocols, uint dwInitialization, out uint pdwActiveProtocol)
        {
            pdwActiveProtocol = 0;
            hCard.Session?.Close();
            // dwInitialization is ignored: the old session is closed and Open resets the chip's
            // session state every time, even where WinSCard with SCARD_LEAVE_CARD would keep the
            // card as it was.
            hCard.Session = VirtualReader.Open();
            if (hCard.Session == null) return WinErrors.SCARD_E_NO_SMARTCARD;
            pdwActiveProtocol = 2;
            return WinErrors.SCARD_S_SUCCESS;
        }

        public static int SCardTransmit(CardHandle hCard, ref SCARD_IO_REQUEST pioSendPci, byte[] pbSendBuffer, int cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref int pcbRecvLength)
        {
            byte[] command = new byte[cbSendLength];
            Buffer.BlockCopy(pbSendBuffer, 0, command, 0, cbSendLength);
            byte[] response = hCard.Session?.Transmit(command);
            if (response == null) return WinErrors.SCARD_W_REMOVED_CARD;
            if (response.Length > pcbRecvLength) return WinErrors.SCARD_E_INSUFFICIENT_BUFFER;
            Buffer.BlockCopy(response, 0, pbRecvBuffer, 0, response.Length);
            pcbRecvLength = response.Length;
            return WinErrors.SCARD_S_SUCCESS;
        }
    }
}
