/*
 * Shared enums for data formats, document and access types, PACE identifiers, Brainpool curve
 * names, DES mode, padding, sex and reading status.
 */
namespace UaidReader.Common
{
  public enum DataFormat
  {
    Bytes,
    Hex,
    Base64
  }

  public enum DocumentType { P, ID, TT, TP, AC }
  public enum AccessType { BacMrz, PaceMrz, PaceCan, PacePin1, PacePin2, PacePuk1, PacePuk2 }
  public enum PaceId {
    id_pas_3DS_CBC_CBC,
    id_pace_AES_CMAC_128,
    id_pace_AES_CMAC_256,
  }

  public enum BrainpoolRfc5639
  {
    brainpoolP160r1,
    brainpoolP192r1,
    brainpoolP224r1,
    brainpoolP256r1,
    brainpoolP320r1,
    brainpoolP384r1,
    brainpoolP512r1,
    /// <summary>
    /// Values start at 0, so this member equals 7, the number of curves listed before it.
    /// </summary>
    eBrainpool_RFC_5639_curveCount
  }

  public enum DesMode
  {
    CBC,
    ECB
  }

  public enum PaddingMode
  {
    PKCS7,
    None
  }
  public enum SexType { Male, Female, Unknown }

  /// <summary>
  /// The first three values track reading a data group and the last three track verifying it; they
  /// travel in MrtdReaderStatusEventArgs.
  /// </summary>
  public enum EF_ReaderStatus
  {
    Reading,
    Read,
    ReadError,
    Verification,
    Verified,
    VerifiedError
  }
}
