/*
 * Byte-level card link: connect, reconnect and disconnect, a settable Connected flag, and sending
 * a buffer for a reply, synchronously or asynchronously.
 */
using System.Threading.Tasks;

namespace UaidReader.Abstraction
{
  public interface IConnection
  {
    bool Connected { get; set; }

    byte[] Transmit(byte[] sendBuffer);
    Task<byte[]> TransmitAsync(byte[] sendBuffer);

    bool Connect();
    bool Reconnect();
    void Disconnect();
  }

}
