using System;

namespace UaidReader.Abstraction
{
  /// <summary>
  /// IDisposable base: Dispose() runs Dispose(true) once and suppresses finalization.
  /// </summary>
  public abstract class Disposable : IDisposable
  {
    protected bool IsDisposed { get; private set; }

    public void Dispose()
    {
      if (IsDisposed) return;
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      IsDisposed = true;
    }
  }
}
