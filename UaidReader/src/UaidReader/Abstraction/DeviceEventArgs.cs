/*
 * Event data naming the card reader device an event concerns; only derived classes can reassign
 * Device after construction.
 */
using System;

namespace UaidReader.Abstraction
{
  public class DeviceEventArgs : EventArgs
  {
    public ICardReaderDevice Device { get; protected set; }

    public DeviceEventArgs(ICardReaderDevice __device)
    {
      Device = __device;
    }

  }

}
