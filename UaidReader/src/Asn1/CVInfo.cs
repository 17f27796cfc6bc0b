/*
 * Maps body fields by application tag: an integer version, UTF-8 identifiers, raw public key
 * bytes, a nested holder authorization, and two dates each read from six digit bytes.
 */
namespace Asn1
{
    using System;
    using Asn1.Attributes;

    public class CVInfo
    {
        [BSIInteger(41)]
        public int Version { get; set; }

        [BSIString(2)]
        public string IssuerId { get; set; }

        [BSIString(73)]
        public byte[] PubKey { get; set; }

        [BSIString(32)]
        public string SubjectId { get; set; }

        [BSIString(76, Constructed = true)]
        public CVHolderAuthorization HolderAuthorization { get; set; }

        [BSIDateCV(37)]
        public DateTime EffectiveDate { get; set; }

        [BSIDateCV(36)]
        public DateTime ExpirationDate { get; set; }
    }
}
