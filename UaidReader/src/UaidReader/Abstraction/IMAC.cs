/*
 * Disposable MAC primitive; the key is passed with the data on every call.
 */
using System;

namespace UaidReader.Abstraction
{
  public interface IMAC : IDisposable
  {
    byte[] Encrypt(byte[] key, byte[] data);
  }
}
