/*
 * Forwards user messages to the platform's Provider, and while Provider is unset every call does
 * nothing. The one-argument overloads fill in the title: empty for ShowMessage and "Error" for
 * ShowError.
 */
namespace UaidReader
{
    using UaidReader.Abstraction;

    public static class Message
    {
        // Записать в поле платформо-специфичный мессенджер.
        public static IMessageContext Provider { get; set; }

        public static void ShowMessage(string title, string message)
        {
            Provider?.ShowMessage(title, message);
        }

        public static void ShowMessage(string message)
        {
            Provider?.ShowMessage(string.Empty, message);
        }

        public static void ShowErrorMessage(string title, string message)
        {
            Provider?.ShowErrorMessage(title, message);
        }

        public static void ShowError(string message)
        {
            Provider?.ShowErrorMessage("Error", message);
        }
    }
}
