/*
 * A named receiver that reacts to a device status change given as DeviceEventArgs.
 */
namespace UaidReader.Abstraction
{
  public interface IDelegateStatus
  {
    string Name { get; }
    void DoCangeStatus(DeviceEventArgs args);
  }
}
