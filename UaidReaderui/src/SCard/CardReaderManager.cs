/*
 * Tracks the smart-card readers visible to the system PC/SC service and reports their arrival,
 * removal and state changes as events. The constructor opens a system-scope context and starts a
 * timer. Every 500 ms the timer compares the current reader names with the known devices, then
 * polls each device's state. The device list is shared between the timer thread and callers, so
 * reads go through a locked copy and updates take the same lock.
 */
using GS.SCard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UaidReader.Abstraction;

namespace UaidReader.ui.SCard
{
    public class CardReaderManager : ICardReaderManager
    {
        /// <summary>
        /// This one context is used for listing, polling and every CardReaderDevice created here.
        /// </summary>
        ContextHandle contextPoint;

        /// <summary>
        /// Lets only one poll run at a time.
        /// </summary>
        SemaphoreSlim semaphoreSlim;

        List<ICardReaderDevice> devices;

        public IEnumerable<ICardReaderDevice> Devices
        {
            get
            {
                lock (devices)
                {
                    // Returns a snapshot, so the timer can add or remove readers while callers
                    // enumerate.
                    return new List<ICardReaderDevice>(devices);
                }
            }
        }

        private Timer ReaderInterrogationTimer = null;

        public event EventHandler<DeviceEventArgs> DeviceAdded;

        public event EventHandler<DeviceEventArgs> DeviceChangeStatus;

        public event EventHandler<DeviceEventArgs> DeviceRemoved;

        public CardReaderManager()
        {
            devices = new List<ICardReaderDevice>();
            semaphoreSlim = new SemaphoreSlim(1, 1);
            WinSCardAPIWrapper.SCardEstablishContext((uint)Scope.System, IntPtr.Zero, IntPtr.Zero, out contextPoint);
            ReaderInterrogationTimer = new Timer(DoTimer, null, 500, 500);
        }

        private void DoTimer(Object state)
        {
            // Waits at most 1 ms, so if the previous tick is still polling, this tick is skipped
            // instead of queued.
            if (semaphoreSlim.Wait(1))
            {
                try
                {
                    CheckListDevices();
                    CheckStatusDevices();
                }
                finally
                {
                    semaphoreSlim.Release();
                }
            }
        }

        private string[] GetListReaders()
        {
            int ReaderCount = 0;

            // The first call, with a null buffer, only asks for the needed length, and the second
            // call fills a buffer of that size.
            if (WinSCardAPIWrapper.SCardListReaders(contextPoint, null, null, ref ReaderCount) == (int)ErrorCode.Success)
            {
                byte[] tempReadersList = new byte[ReaderCount];
                if (WinSCardAPIWrapper.SCardListReaders(contextPoint, null, tempReadersList, ref ReaderCount) == (int)ErrorCode.Success && 2 < ReaderCount)
                {
                    // The result is a list of names separated by zero characters and closed by two
                    // of them. Dropping the last two characters and splitting on zero gives the
                    // names: e.g. "A\0B\0\0" with count 5 becomes "A\0B" and then A and B. A count
                    // of two or less gives no names.
                    return (Encoding.UTF8.GetString(tempReadersList)).Substring(0, ReaderCount - 2).Split('\x000');
                }
            }

            return new string[] { };
        }

        private bool CheckListDevices()
        {
            // Starts with every known device and crosses off each one the system still reports;
            // whatever is left has disappeared.
            var remainingDevices = new List<ICardReaderDevice>(Devices);


            var names = GetListReaders();
            for (int i = 0; i < names.Length; i++)
            {
                var Name = names[i];
                if (!string.IsNullOrEmpty(Name))
                {
                    var device = remainingDevices.Where(p => p.Name == Name).FirstOrDefault();
                    if (null != device)
                    {
                        remainingDevices.Remove(device);
                    }
                    else
                    {
                        // A new device object is created for every name not already known.
                        Device_Added(this, new DeviceEventArgs(new CardReaderDevice(contextPoint, Name)));
                    }
                }
            }


            foreach (var device in remainingDevices)
            {
                Device_Removed(this, new DeviceEventArgs(device));
            }

            return true;
        }


        private void CheckStatusDevices()
        {
            foreach (var device in Devices.OfType<IDelegateStatus>())
            {
                SCARD_READERSTATE[] ReaderStates = new SCARD_READERSTATE[]{
                        new SCARD_READERSTATE{
                        m_szReader = device.Name
                        }
                    };

                // The reader's current state is left at its default, so the call returns the
                // present state within the 10 ms timeout instead of waiting for a change. Only a
                // successful call notifies the device.
                if (WinSCardAPIWrapper.SCardGetStatusChange(contextPoint, 10, ReaderStates, 1) == (int)ErrorCode.Success)
                {
                    device.DoCangeStatus(new DeviceChangeStatusEventArgs(device as ICardReaderDevice, ReaderStates[0]));
                }
            }
        }

        private void Device_Added(object sender, DeviceEventArgs e)
        {
            if (e != null && e.Device != null)
            {
                var device = e.Device;
                lock (devices)
                {
                    // A name already in the list is ignored, so a reader is never added twice.
                    if (null != devices.FirstOrDefault(d => d.Name == device.Name))
                        return;

                    devices.Add(device);
                }

                // Attaches the handlers subscribed to DeviceChangeStatus at this moment; handlers
                // added to the manager later do not reach devices already in the list.
                device.OnDeviceChangeStatus += DeviceChangeStatus;

                if (DeviceAdded != null)
                    DeviceAdded(this, e);
            }
        }

        private void Device_Removed(object sender, DeviceEventArgs e)
        {
            if (e != null && e.Device != null)
            {
                var device = e.Device;

                // Detached before removal, so a removed device no longer raises status events
                // through the manager.
                device.OnDeviceChangeStatus -= DeviceChangeStatus;

                lock (devices)
                {
                    devices.Remove(device);
                }
                if (DeviceRemoved != null)
                    DeviceRemoved(this, e);
            }
        }
    }
}
