/*
 * Declares a store of certificates that can be enumerated, narrowed to another store by subject
 * id, and asked to sign data with a chosen certificate. Each certificate exposes issuer and
 * subject ids, a CrtType, a validity window and its encoding, and can sign when its private key is
 * loaded.
 */
using System;
using System.Collections.Generic;

namespace BSI.Abstraction
{
  public enum CrtType { CV, DVOF, DVOD, IS}
  public interface IStorage : IEnumerable<ICertificate>
  {
    IStorage SequenceCrt(string SubjectId);
    byte[] Sign(ICertificate crt, byte[] data);
  }

  public interface ICertificate
  {
    string IssuerId { get; }
    string SubjectId { get; }
    CrtType Type { get; }

    DateTime EffectiveDate { get; }
    DateTime ExpirationDate { get; }

    byte[] GetEncoded();

    bool IsPrivateLoaded { get; }
    bool Sign(byte[] buffer, out byte[] sign);
  }
}
