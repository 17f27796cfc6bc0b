// Stand-in tool (card maker for the virtual chip): a BSI certificate storage (BSI.Abstraction.IStorage)
// over the folder of CV certificates (*.cvcert) and terminal keys (<name>.key) that the maker writes,
// for callers that read fingerprints (J16).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
            var body = Der.Find(Der.Find(encoded, 0x7F21), 0x7F4E);
            IssuerId = Encoding.ASCII.GetString(Der.Find(body, 0x42));
            SubjectId = Encoding.ASCII.GetString(Der.Find(body, 0x5F20));
            int role = Der.Find(Der.Find(body, 0x7F4C), 0x53)[0] & 0xC0;
            Type = role == 0xC0 ? CrtType.CV : role == 0x80 ? CrtType.DVOD : role == 0x40 ? CrtType.DVOF : CrtType.IS;
            EffectiveDate = Date(Der.Find(body, 0x5F25));
            ExpirationDate = Date(Der.Find(body, 0x5F24));
        }

        static DateTime Date(byte[] d) => new DateTime(2000 + d[0] * 10 + d[1], d[2] * 10 + d[3], d[4] * 10 + d[5]);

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
