/*
 * Exposes a settable ISignatureInformation, the same shape as ISODInfo.
 */
namespace UaidReader.Abstraction
{
  public interface IDSTUInfo
  {
    ISignatureInformation Signature { get; set; }
  }
}
