/*
 * Base for log sinks; each subclass decides where a message goes.
 */
namespace UaidReader.Abstraction
{
  public abstract class LoggerBase
  {
    public abstract void Log(string message);
  }
}
