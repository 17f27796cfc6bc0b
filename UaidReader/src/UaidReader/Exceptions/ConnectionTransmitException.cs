/*
 * Exception type for transmit failures, with an empty constructor and a message-only constructor.
 */
using System;

namespace UaidReader.Exceptions
{
    public class ConnectionTransmitException : Exception
    {
        public ConnectionTransmitException()
        {

        }
        public ConnectionTransmitException(string message) : base(message)
        {

        }
    }
}
