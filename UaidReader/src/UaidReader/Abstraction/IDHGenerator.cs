/*
 * Key agreement: GenerateKey makes own key bytes, optionally from a peer key and nonce; Compute
 * takes a peer public key.
 */
using System;

namespace UaidReader.Abstraction
{
  public interface IDHGenerator : IDisposable
  {
    byte[] GenerateKey();

    byte[] GenerateKey(byte[] pubKey, byte[] bnNonce);

    byte[] Compute(byte[] pubKey);
  }
}
