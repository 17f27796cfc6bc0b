// Stand-in for the card reader device (the GS.SCard PC/SC wrapper is not served): the handles,
// structures and codes that the reader program uses, with the WinSCard values.
using System;

namespace GS.SCard
{
    public class ContextHandle : IDisposable
    {
        /// <summary>
        /// Disposing releases nothing in this stub, whereas with WinSCard a context stays open
        /// until SCardReleaseContext frees it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class CardHandle : IDisposable
    {
        internal VirtualReader.Session Session;

        public void Dispose()
        {
            Session?.Close();
            Session = null;
        }
    }

    public struct SCARD_READERSTATE
    {
        public string m_szReader;
        public uint m_dwCurrentState;
        public uint m_dwEventState;
    }

    public struct SCARD_IO_REQUEST
    {
        public uint dwProtocol;
        public uint cbPciLength;
    }

    public enum Scope : uint
    {
        System = 2
    }

    public enum ErrorCode : int
    {
        Success = 0
    }
}

namespace GS.SCard.Consts
{
    public static class WinErrors
    {
        public const int SCARD_S_SUCCESS = 0;
        public const int SCARD_E_INSUFFICIENT_BUFFER = unchecked((int)0x80100008);
        public const int SCARD_E_UNKNOWN_READER = unchecked((int)0x80100009);
        public const int SCARD_E_NO_SMARTCARD = unchecked((int)0x8010000C);
        public const int SCARD_E_NO_READERS_AVAILABLE = unchecked((int)0x8010002E);
        public const int SCARD_W_REMOVED_CARD = unchecked((int)0x80100069);
    }
}

namespace GS.SCard.Constants
{
    [Flags]
    public enum SCardProtocol : uint
    {
        SCARD_PROTOCOL_T0 = 1,
        SCARD_PROTOCOL_T1 = 2
    }
}

namespace GS.SCard.Enums
{
    public enum SCARD_CARD_STATE : uint
    {
        UNKNOWN = 0
    }
}
