/*
 * Lists the four ASN.1 tag classes: universal, application, context-specific and private.
 */
namespace Asn1.Attributes
{
  public enum Asn1Class { Universal, Application, Context, Private }
}
