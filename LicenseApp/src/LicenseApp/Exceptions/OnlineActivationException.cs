using System;

namespace LicenseApp.Exceptions
{
    /// <summary>
    /// The online activation failed; the message is the one to show (a Resources text).
    /// </summary>
    public class OnlineActivationException : Exception
    {
        public OnlineActivationException(string message)
            : base(message)
        {
        }
    }
}
