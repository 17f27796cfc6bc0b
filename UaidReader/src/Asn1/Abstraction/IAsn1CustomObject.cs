/*
 * Contracts for objects that fill themselves from a byte range, with a context that builds
 * new()-constructible types from a buffer.
 */
namespace Asn1.Abstraction
{
  public interface IAsn1CustomObject
  {
    void Parce(IParcerContext ctx, byte[] buffer, int offset, int length);
  }

  public interface IParcerContext
  {
    T Parce<T>(byte[] buffer) where T : new();
  }
}
