/*
 * Application tag 33 holds a CVInfo body (tag 78) and raw signature bytes (tag 55).
 */
namespace Asn1
{
    using Asn1.Attributes;

    [Application(33, Constructed = true)]
    public class CVCert
    {
        [Application(78, Constructed = true)]
        public CVInfo Info { get; set; }

        [BSIString(55)]
        public byte[] Signature { get; set; }
    }
}
