/*
 * UI host contract: a startup hook, three ways to run an Action (InvokeAsync yields a Task), and
 * card reader enumeration with add and remove events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UaidReader.Abstraction
{
  public interface IAppDesktop
  {
    void OnStartup(object app);
    void Invoke(Action callback);
    void InvokeWait(Action callback);
    Task InvokeAsync(Action callback);
    IEnumerable<ICardReader> GetCardReaders();

    event EventHandler<ICardReader> CardReaderAdded;
    event EventHandler<ICardReader> CardReaderRemoved;
  }
}
