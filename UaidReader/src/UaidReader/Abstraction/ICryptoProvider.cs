/*
 * Factory for the cryptographic primitives: Triple DES, DES, AES, SHA-1, SHA-256, two MAC
 * variants, and three key-agreement generators (DH, ECDH and a PACE variant of ECDH). Every type
 * it returns is IDisposable, so the caller owns each object it creates and disposes it.
 */
using Asn1;
using System;

namespace UaidReader.Abstraction
{
  public interface ICryptoProvider
  {
    ITripleDES CreateTripleDes();
    IDES CreateDes();
    IHash CreateSha1();

    IDHGenerator CreateDH();
    IDHGenerator CreateECDH();
    IDHGenerator CreateECDH_PACE();

    IAES CreateAes();
    IHash CreateSha256();
    IMAC CreateMac();
    IMAC CreateRMac();
  }

  public interface IDES : IDisposable
  {
    /// <summary>
    /// Unlike ITripleDES, no IV is passed; padding falls back to PKCS7 when the argument is
    /// omitted.
    /// </summary>
    void Initialize(byte[] key, UaidReader.Common.DesMode desMode, UaidReader.Common.PaddingMode paddingMode = UaidReader.Common.PaddingMode.PKCS7);
    int Encrypt(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
    int Decrypt(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
  }
}
