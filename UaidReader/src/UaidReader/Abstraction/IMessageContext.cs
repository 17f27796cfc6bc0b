/*
 * UI sink for showing plain or error messages, each with a title.
 */
namespace UaidReader.Abstraction
{
  public interface IMessageContext
  {
    void ShowMessage(string title, string message);
    void ShowErrorMessage(string title, string message);
  }

}
