/*
 * A named card reader that reports readiness, opens a connection and can refresh.
 */
namespace UaidReader.Abstraction
{
  public interface ICardReader
  {
    string Name { get; }
    bool IsReady { get; }

    IConnection GetConnection();
    void Refresh();
  }
}
