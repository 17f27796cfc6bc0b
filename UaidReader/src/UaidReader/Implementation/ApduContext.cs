/*
 * Serializes each ApduCommand to bytes, hands them to the card connection unchanged and wraps the
 * raw reply in an ApduResponse. It adds no secure messaging; BacFactory and PaceFactory take an
 * IApduContext like this one as the transport under their session contexts.
 */
using System;
using System.Threading.Tasks;
using UaidReader.Abstraction;
using UaidReader.Apdu;

namespace UaidReader.Implementation
{
    /// <summary>
    /// Plain APDU exchange over the card connection.
    /// </summary>
    public class ApduContext : IApduContext
    {
        readonly IConnection Connection;

        public ApduContext(IConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public ApduResponse Transmit(ApduCommand command)
        {
            return new ApduResponse(Connection.Transmit(command.GetBytes()));
        }

        public async Task<ApduResponse> TransmitAsync(ApduCommand command)
        {
            return new ApduResponse(await Connection.TransmitAsync(command.GetBytes()));
        }
    }
}
