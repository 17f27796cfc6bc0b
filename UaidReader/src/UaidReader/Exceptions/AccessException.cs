namespace UaidReader.Exceptions
{
    /// <summary>
    /// Исключение, возникающее при работе с защитой доступа к паспорту
    /// </summary>
    public class AccessException : MrtdException
    {
        /// <summary>
        /// Оставшиеся попытки ввода пароля
        /// </summary>
        public int AttemptsRemaining { get; private set; } = -1;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="message">Сообщение</param>
        public AccessException(string message) : base(message)
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="status">Код ошибки</param>
        public AccessException(string message, ushort status) : base(message, status)
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="status">Код ошибки</param>
        /// <param name="attemptsRemaining">Оставшиеся попытки ввода пароля</param>
        public AccessException(string message, ushort status, int attemptsRemaining) : base(message, status)
        {
            // This is the only constructor that sets the count; the other two leave it at -1,
            // which means the number of attempts is unknown.
            AttemptsRemaining = attemptsRemaining;
        }
    }
}
