// Stand-in tool (card maker for the virtual chip): a BSI certificate storage (BSI.Abstraction.IStorage)
// over the folder of CV certificates (*.cvcert) and terminal keys (<name>.key) that the maker writes,
// for callers that read fingerprints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Asn1;
using BSI.Abstraction;
using Org.BouncyCastle.Math;

namespace CardMaker
{
    public class CvStorage : IStorage
    {
        readonly List<CvCertificate> certificates;

        public CvStorage(IEnumerable<CvCertificate> certificates)
        {
            this.certificates = certificates.ToList();
        }

        public static CvStorage Load(string folder)
        {
            return new CvStorage(Directory.GetFiles(folder, "*.cvcert").Select(path =>
            {
                var key = Path.ChangeExtension(path, ".key");
                return new CvCertificate(File.ReadAllBytes(path), File.Exists(key) ? new BigInteger(File.ReadAllText(key).Trim(), 16) : null);
            }));
        }

        /// <summary>The chain under the CVCA named subjectId: DV, then terminal; null when none.</summary>
        public IStorage SequenceCrt(string SubjectId)
        {
            var dv = certificates.FirstOrDefault(c => c.IssuerId == SubjectId && c.SubjectId != SubjectId);
            var terminal = dv == null ? null : certificates.FirstOrDefault(c => c.IssuerId == dv.SubjectId && c.IsPrivateLoaded);
            return terminal == null ? null : new CvStorage(new[] { dv, terminal });
        }

        public byte[] Sign(ICertificate crt, byte[] data) => crt.Sign(data, out var sign) ? sign : null;

        public IEnumerator<ICertificate> GetEnumerator() => certificates.Cast<ICertificate>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CvCertificate : ICertificate
    {
        readonly byte[] encoded;
        readonly BigInteger privateKey;

        public CvCertificate(byte[] encoded, BigInteger privateKey)
        {
            this.encoded = encoded;
            this.privateKey = privateKey;
            var body = new ParcerContext().Parce<CVCert>(encoded).Info;
            IssuerId = body.IssuerId;
            SubjectId = body.SubjectId;
            var role = body.HolderAuthorization.Authorization;
            bool dvod = role[CVHolderAuthorization.AUTHORIZATION_IS_ROLE_DVOD_BIT], dvof = role[CVHolderAuthorization.AUTHORIZATION_IS_ROLE_DVOF_BIT];
            Type = dvod && dvof ? CrtType.CV : dvod ? CrtType.DVOD : dvof ? CrtType.DVOF : CrtType.IS;
            EffectiveDate = body.EffectiveDate;
            ExpirationDate = body.ExpirationDate;
        }

        public string IssuerId { get; }
        public string SubjectId { get; }
        public CrtType Type { get; }
        public DateTime EffectiveDate { get; }
        public DateTime ExpirationDate { get; }

        /// <summary>The whole CV certificate, 7F21 {7F4E body, 5F37 signature}.</summary>
        public byte[] GetEncoded() => (byte[])encoded.Clone();

        public bool IsPrivateLoaded => privateKey != null;

        public bool Sign(byte[] buffer, out byte[] sign)
        {
            sign = privateKey == null ? null : Pki.SignPlain(privateKey, buffer);
            return sign != null;
        }
    }
}
