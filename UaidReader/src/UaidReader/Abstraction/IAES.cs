/*
 * Disposable AES contract: Initialize takes key, IV and key size, and Encrypt and Decrypt read an
 * input range and write at an output offset, each returning an int.
 */
using System;

namespace UaidReader.Abstraction
{
  public interface IAES : IDisposable
  {
    void Initialize(byte[] key, byte[] iv, int keySize);
    int Encrypt(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
    int Decrypt(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
  }
}
