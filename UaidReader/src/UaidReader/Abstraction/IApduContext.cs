/*
 * Sends an ApduCommand to a card and returns its ApduResponse, blocking or as a task.
 */
using System.Threading.Tasks;
using UaidReader.Apdu;

namespace UaidReader.Abstraction
{
  public interface IApduContext
  {
    ApduResponse Transmit(ApduCommand command);
    Task<ApduResponse> TransmitAsync(ApduCommand command);
  }

}
