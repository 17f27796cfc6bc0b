/*
 * Shows plain and error message boxes from any thread by running MessageBox.Show on the
 * application dispatcher. Dispatcher.Invoke is synchronous, so the calling thread waits until the
 * user closes the box.
 */
using System.Windows;
using UaidReader.Abstraction;

namespace UaidReader.Desktop.Messaging
{
    public class MessageContext : IMessageContext
    {
        public void ShowMessage(string title, string message)
        {
            Application.Current.Dispatcher.Invoke(
                new System.Action(
                    delegate ()
                    {
                        MessageBox.Show(message, title);
                    }
                )
            );
        }

        public void ShowErrorMessage(string title, string message)
        {
            Application.Current.Dispatcher.Invoke(
                new System.Action(
                    delegate ()
                    {
                        // MessageBoxImage.Hand shows the error icon.
                        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                )
            );
        }
    }
}
