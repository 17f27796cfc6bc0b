/*
 * Disposable Triple DES contract: Initialize takes key, IV, CBC or ECB mode and padding, PKCS7
 * unless given. Encrypt and Decrypt read an input range into an output buffer at an offset and
 * return an int.
 */
using Asn1;
using System;
using UaidReader.Common;

namespace UaidReader.Abstraction
{
  public interface ITripleDES : IDisposable
  {
    void Initialize(byte[] key, byte[] iv, DesMode desMode, PaddingMode paddingMode = PaddingMode.PKCS7);
    int Encrypt(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
    int Decrypt(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
  }
}
