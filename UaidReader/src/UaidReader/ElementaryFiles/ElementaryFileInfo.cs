/*
 * Key-agreement and cipher kinds, each with a none value first.
 */
namespace UaidReader.ElementaryFiles
{
  public enum KeyInfo { none, DH, ECDH }
  public enum AlgInfo { none, TripleDES, AES }
}
