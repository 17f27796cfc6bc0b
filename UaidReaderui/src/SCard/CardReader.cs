/*
 * Adapts a card reader device to the ICardReader view. The constructor requires a device, copies
 * its readiness and subscribes to its status-change event so that IsReady follows the device. The
 * name, the connection and equality are all taken from the wrapped device.
 */
using System;
using UaidReader.Abstraction;
using UaidReader.Common;

namespace UaidReader.ui.SCard
{
    class CardReader : BindableBase, ICardReader
    {
        private ICardReaderDevice device;

        internal CardReader(ICardReaderDevice device)
        {
            if (device == null)
            {
                LogHelper.Log("ArgumentNullException " + Environment.StackTrace + "device");
            }
            // A null device is logged with the current stack trace before the exception is thrown.
            this.device = device ?? throw new ArgumentNullException("device");
            IsReady = device?.IsReady ?? false;
            this.device.OnDeviceChangeStatus += DeviceChangeStatus;
        }

        private void DeviceChangeStatus(object sender, DeviceEventArgs e)
        {
            IsReady = device?.IsReady ?? false;
        }

        public string Name
        {
            get
            {
                return device?.Name;
            }
        }

        public IConnection GetConnection()
        {
            return device;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Equality accepts either the wrapped device itself or another CardReader around an
            // equal device, and hashing on the device keeps such readers in the same bucket.
            if (obj.GetType() == device.GetType()) return device.Equals(obj);
            return (obj.GetType() == GetType()) && device.Equals((obj as CardReader).device);
        }

        public override int GetHashCode()
        {
            return device.GetHashCode();
        }
        private bool __isReady;
        public bool IsReady {
            get
            {
                return __isReady;
            }
            set
            {
                SetProperty(ref __isReady, value);
            }
        }

        public void Refresh()
        {
        }
    }
}
