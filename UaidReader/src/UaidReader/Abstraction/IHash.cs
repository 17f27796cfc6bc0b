/*
 * Disposable hash primitive returning the digest of a whole buffer.
 */
using System;

namespace UaidReader.Abstraction
{
  public interface IHash : IDisposable
  {
    byte[] ComputeHash(byte[] buffer);
  }
}
