namespace UaidReader.Exceptions
{
    /// <summary>
    /// Исключение, возникающее при работе с защитой карты
    /// </summary>
    public class CardLockException : MrtdException
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="message">Сообщение</param>
        public CardLockException(string message) : base(message)
        {
        }
    }
}
