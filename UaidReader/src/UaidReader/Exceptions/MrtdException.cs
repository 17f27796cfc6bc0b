using System;

namespace UaidReader.Exceptions
{
    /// <summary>
    /// Базовый класс для исключений, возникащих при работе с паспортом и при нарушении протокола обмена
    /// </summary>
    public class MrtdException : Exception
    {
        /// <summary>
        /// Код ошибки PCSC
        /// </summary>
        public ushort Status { get; private set; }

        /// <summary>
        /// Текст статуса
        /// </summary>
        public string StatusString { get; private set; }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="message">Сообщение</param>
        public MrtdException(string message) : base(message)
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="status">Код ошибки PCSC</param>
        public MrtdException(string message, ushort status)
            : base(message)
        {
            // Status is kept as SW1 in the high byte and SW2 in the low byte.
            Status = status;
            // StatusString is set only by this constructor; with the message-only one it stays
            // null and Status stays 0.
            StatusString = string.Format("SW={0:X04}", status);
        }
    }
}
