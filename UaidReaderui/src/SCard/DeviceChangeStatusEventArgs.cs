/*
 * Carries a reader-state snapshot with the device, which CardReaderDevice.DoCangeStatus reads to
 * derive readiness and card state.
 */
using GS.SCard;
using UaidReader.Abstraction;

namespace UaidReader.ui.SCard
{
    public class DeviceChangeStatusEventArgs : DeviceEventArgs
    {
        public SCARD_READERSTATE state;

        public DeviceChangeStatusEventArgs(ICardReaderDevice __device, SCARD_READERSTATE __state):base(__device)
        {
            state = __state;
        }
    }
}
