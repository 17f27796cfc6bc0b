/*
 * A card reader device that is itself an IConnection, adding name, readiness and connect,
 * disconnect and status-change events.
 */
using System;

namespace UaidReader.Abstraction
{


  public interface ICardReaderDevice : IConnection
  {
    bool IsReady { get; }
    String Name { get; }

    event EventHandler<DeviceEventArgs> OnConnected;
    event EventHandler<DeviceEventArgs> OnDisconnected;

    event EventHandler<DeviceEventArgs> OnDeviceChangeStatus;
  }
}
