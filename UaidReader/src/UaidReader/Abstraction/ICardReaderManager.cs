/*
 * Exposes the current card reader devices and raises added, removed and status-change events, each
 * carrying the affected device in DeviceEventArgs.
 */
using System;
using System.Collections.Generic;

namespace UaidReader.Abstraction
{
  public interface ICardReaderManager
  {
    IEnumerable<ICardReaderDevice> Devices { get; }


    event EventHandler<DeviceEventArgs> DeviceAdded;
    event EventHandler<DeviceEventArgs> DeviceChangeStatus;

    event EventHandler<DeviceEventArgs> DeviceRemoved;
  }
}
