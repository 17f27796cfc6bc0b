/*
 * Represents one named PC/SC reader within a context and holds the card session on it.
 * DoCangeStatus receives reader-state snapshots and sets IsReady; a drop in readiness disconnects
 * the card first and then raises OnDeviceChangeStatus. Connect opens a card handle and records the
 * negotiated protocol, which Transmit uses to send commands through the WinSCard wrapper.
 * Disconnect and Dispose release the handle.
 */
using System;
using System.Threading.Tasks;
using GS.SCard;
using GS.SCard.Constants;
using GS.SCard.Consts;
using GS.SCard.Enums;
using UaidReader.Abstraction;
using UaidReader.Exceptions;

namespace UaidReader.ui.SCard
{

    class CardReaderDevice : Disposable, ICardReaderDevice, IDelegateStatus
    {
        private ContextHandle Context;

        public event EventHandler<DeviceEventArgs> OnConnected;
        public event EventHandler<DeviceEventArgs> OnDisconnected;
        public event EventHandler<DeviceEventArgs> OnDeviceChangeStatus;

        /// <summary>
        /// Protocol negotiated by Connect or Reconnect; Transmit copies it into the I/O request
        /// header.
        /// </summary>
        private uint activeSCardProtocol;
        private CardHandle phCARD = null;
        SCARD_CARD_STATE cardState;

        public CardReaderDevice( ContextHandle Context, string deviceName)
        {
            if (Context == null)
            {
                LogHelper.Log("ArgumentNullException " + Environment.StackTrace + "Context");
            }
            this.Context = Context ?? throw new ArgumentNullException("Context");
            Name = deviceName;
            cardState = SCARD_CARD_STATE.UNKNOWN;
        }

        public void DoCangeStatus(DeviceEventArgs args)
        {
            // Ready means the present bit is set and the empty bit is clear: an event state
            // masking to 0x20 gives ready, while one masking to 0x10 or 0x30 does not.
            SCARD_READERSTATE rstate = (args as DeviceChangeStatusEventArgs).state;
            // 0x30 = SCARD_STATE_EMPTY | SCARD_STATE_PRESENT, 0x20 = SCARD_STATE_PRESENT
            IsReady = ((rstate.m_dwEventState & 0x30u) == 0x20u)
                            ;
            cardState = (SCARD_CARD_STATE)rstate.m_dwEventState;
        }



        public string Name
        {
            get; private set;
        }

        private bool __is_ready;

        public bool IsReady
        {
            get
            {
                return __is_ready;
            }
            
            private set
            {
                if (value != __is_ready)
                {
                    // Dropping readiness disconnects before the event fires, so handlers already
                    // see the card handle released.
                    if (!value) Connected = false;
                    __is_ready = value;
                    OnDeviceChangeStatus?.Invoke(this, new DeviceEventArgs(this));
                }
            }
        }

        private bool __connected;
        public bool Connected
        {
            get
            {
                return __connected;
            }
            set
            {
                if (value != __connected)
                {
                    // Connect and Disconnect update the backing field themselves, so this setter
                    // only chooses which one to call.
                    if (value) Connect();
                    else Disconnect();
                }
            }
        }

        public byte[] Transmit(byte[] sendBuffer)
        {
            // The handle is read once: the polling thread may disconnect the card meanwhile.
            var card = phCARD;
            if (card == null) throw new ConnectionTransmitException("Паспорт отсутствует в ридере");
            SCARD_IO_REQUEST sci;
            sci.dwProtocol = activeSCardProtocol;
            // Eight bytes is the size of the request header's two 32-bit fields.
            sci.cbPciLength = 8;

            // Passed in as the receive buffer's capacity and set on return to the byte count the
            // card sent; the reply is trimmed to that count, so a 2-byte reply gives a 2-byte
            // array.
            int outDataLen = 4096;
            byte[] recvBuffer = new byte[outDataLen];

            var res = WinSCardAPIWrapper.SCardTransmit(card, ref sci, sendBuffer, sendBuffer.Length, IntPtr.Zero, recvBuffer, ref outDataLen);
            if (res == WinErrors.SCARD_S_SUCCESS)
            {
                byte[] result = new byte[outDataLen];
                Buffer.BlockCopy(recvBuffer, 0, result, 0, outDataLen);
                return result;
            }
            // Any non-success result code yields null instead of an exception.
            return null;
        }

        public Task<byte[]> TransmitAsync(byte[] sendBuffer)
        {
            // Transmit runs synchronously on the caller's thread, so its exceptions come from this
            // call rather than through the returned task.
            return Task.FromResult(Transmit(sendBuffer));
        }

        public bool Connect()
        {
            // An already connected device returns true without calling the API; OnConnected fires
            // only when SCardConnect succeeds.
            if (!__connected)
            {
                __connected = WinSCardAPIWrapper.SCardConnect(Context, Name, 1u, (uint)(SCardProtocol.SCARD_PROTOCOL_T0 | SCardProtocol.SCARD_PROTOCOL_T1),
                out phCARD,
                out activeSCardProtocol) == WinErrors.SCARD_S_SUCCESS;
                if( __connected) OnConnected?.Invoke(this, new DeviceEventArgs(this));
            }
            return __connected;
        }

        public bool Reconnect()
        {
            // While a handle is still held, the session is re-established and the protocol
            // renegotiated without raising OnConnected; otherwise a full Connect is made.
            if (phCARD != null)
            {
                __connected = WinSCardAPIWrapper.SCardReconnect(phCARD, 1u, (uint)(SCardProtocol.SCARD_PROTOCOL_T0 | SCardProtocol.SCARD_PROTOCOL_T1),
                                                                2u,
                                                                out activeSCardProtocol) == WinErrors.SCARD_S_SUCCESS;
                return (__connected);
            }
            else
            {
                return Connect();
            }
        }

        public void Disconnect()
        {
            // OnDisconnected fires only when a handle was actually released, while the connected
            // flag is cleared in every case.
            if (phCARD != null)
            {
                phCARD.Dispose();
                phCARD = null;
                OnDisconnected?.Invoke(this, new DeviceEventArgs(this));
            }
            __connected = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Going through the Connected setter releases any open card handle before base
            // disposal.
            Connected = false;
            base.Dispose(disposing);
        }
    }
}
