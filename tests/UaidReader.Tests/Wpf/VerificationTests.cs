using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using UaidReader.Abstraction;
using UaidReader.ElementaryFiles;
using UaidReader.ui.Abstraction;
using UaidReader.ui.Implementation;
using Xunit;

namespace UaidReader.Tests.Wpf
{
    /// <summary>
    /// Holds the test's own CA certificate and finds certificates as CertificateStorage does
    /// (serial-number suffix, selector, or all).
    /// </summary>
    internal class TestStorage : ICertificateStorage
    {
        private readonly List<X509Certificate> list = new List<X509Certificate>();
        public IEnumerable<X509Certificate> Certificates => list;
        public void Add(X509Certificate crt) => list.Add(crt);
        public void Remove(X509Certificate crt) => list.Remove(crt);
        public IEnumerable<X509Certificate> GetMatches(object selector)
        {
            if (selector is byte[] id)
                return list.Where(c => c.SerialNumber.ToByteArrayUnsigned().Reverse().Take(id.Length).Reverse().SequenceEqual(id));
            if (selector is IX509Selector sel)
                return list.Where(c => sel.Match(c));
            return list;
        }
    }

    public enum Signer { Good, ChangedData, Unknown }

    public class VerificationTests
    {
        private static readonly SecureRandom Random = new SecureRandom();
        private static readonly byte[] RecordKeyId = { 0x0A, 0x0B };

        private readonly TestStorage storage = new TestStorage();
        private readonly AsymmetricCipherKeyPair caKey = NewKey(), otherCaKey = NewKey(), signerKey = NewKey();
        private readonly X509Certificate ca, signer, unknownSigner;

        public VerificationTests()
        {
            ca = Certificate("CN=Test CSCA, O=Test", caKey.Public, "CN=Test CSCA, O=Test", caKey.Private, 1);
            storage.Add(ca);
            signer = Certificate("CN=Test Signer, O=Test Org, SERIALNUMBER=12345678", signerKey.Public, "CN=Test CSCA, O=Test", caKey.Private, 0x01020A0B);
            unknownSigner = Certificate("CN=Test Signer, O=Test Org", signerKey.Public, "CN=Other CA", otherCaKey.Private, 0x01020A0C);
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            var gen = GeneratorUtilities.GetKeyPairGenerator("ECDSA");
            gen.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, Random));
            return gen.GenerateKeyPair();
        }

        private static X509Certificate Certificate(string subject, AsymmetricKeyParameter key, string issuer, AsymmetricKeyParameter issuerKey, long serial)
        {
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.ValueOf(serial));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetIssuerDN(new X509Name(issuer));
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(1));
            gen.SetPublicKey(key);
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", issuerKey));
        }

        /// <summary>
        /// CMS SignedData over content with the signer certificate inside; ChangedData alters the
        /// signed content afterwards, Unknown signs with a certificate the storage cannot vouch for.
        /// </summary>
        private byte[] Cms(Signer who, string contentType, byte[] content)
        {
            var crt = who == Signer.Unknown ? unknownSigner : signer;
            var gen = new CmsSignedDataGenerator();
            gen.AddSigner(signerKey.Private, crt, CmsSignedGenerator.DigestSha256);
            gen.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { crt })));
            var cms = gen.Generate(contentType, new CmsProcessableByteArray(content), true).GetEncoded();
            if (who == Signer.ChangedData)
                Change(cms, content);
            return cms;
        }

        private static void Change(byte[] buffer, byte[] part)
        {
            for (int i = 0; ; i++)
                if (buffer.Skip(i).Take(part.Length).SequenceEqual(part)) { buffer[i + part.Length - 1] ^= 1; return; }
        }

        [Theory]
        [InlineData(Signer.Good, ValidState.Verified)]
        [InlineData(Signer.ChangedData, ValidState.Error)]
        [InlineData(Signer.Unknown, ValidState.Error)]
        public async System.Threading.Tasks.Task Dg13SignerIsChecked(Signer who, ValidState expected)
        {
            var cms = Cms(who, CmsSignedGenerator.Data, Encoding.UTF8.GetBytes("DSTU signed data"));

            var info = await new VerificationContext(storage).LoadDstuAsync(cms);

            Assert.Equal(expected, info.State);
            Assert.Equal(expected == ValidState.Error, !string.IsNullOrEmpty(info.Error));
            if (who == Signer.Good)
            {
                Assert.Equal(("Test Signer", "Test Org", "Test CSCA", "12345678"), (info.SubjectCN, info.SubjectOrg, info.IssuerCN, info.SubjectEDRPOUCode));
                Assert.InRange(info.SignTime, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            }
        }

        /// <summary>
        /// 7F2x { Notation { text, SEQ { [0] keyId } }, ecdsa-with-SHA256, BIT STRING signature }.
        /// </summary>
        private byte[] Record(int tag, Signer who, byte[] keyId)
        {
            var notation = new DerSequence(new DerOctetString(Encoding.UTF8.GetBytes("KYIV<<KHRESHCHATYK<1")),
                new DerSequence(new DerTaggedObject(false, 0, new DerOctetString(keyId))));
            var sig = SignerUtilities.GetSigner("SHA256WITHECDSA");
            sig.Init(true, signerKey.Private);
            var bytes = notation.GetEncoded();
            sig.BlockUpdate(bytes, 0, bytes.Length);
            var record = new DerApplicationSpecific(tag, new Asn1EncodableVector(notation,
                new AlgorithmIdentifier(X9ObjectIdentifiersEcdsaWithSha256), new DerBitString(sig.GenerateSignature()))).GetEncoded();
            if (who == Signer.ChangedData)
                Change(record, Encoding.UTF8.GetBytes("KHRESHCHATYK"));
            return record;
        }

        private static readonly DerObjectIdentifier X9ObjectIdentifiersEcdsaWithSha256 = new DerObjectIdentifier("1.2.840.10045.4.3.2");

        [Theory]
        [InlineData(0x20, Signer.Good, ValidState.Verified)]
        [InlineData(0x21, Signer.Good, ValidState.Verified)]
        [InlineData(0x22, Signer.Good, ValidState.Verified)]
        [InlineData(0x21, Signer.ChangedData, ValidState.Error)]
        [InlineData(0x20, Signer.Unknown, ValidState.Error)]
        public async System.Threading.Tasks.Task RecordSignatureIsCheckedWithStorageCertificate(int sfi, Signer who, ValidState expected)
        {
            // The signer's certificate is found by the trailing bytes of its serial number.
            storage.Add(signer);
            var record = Record(sfi, who, who == Signer.Unknown ? new byte[] { 0x0A, 0x0C } : RecordKeyId);

            var info = await new VerificationContext(storage).VerifyDataGroupAsync(sfi, record);

            Assert.Equal(expected, info.State);
            Assert.Equal(who == Signer.Unknown ? null : "Test Signer", info.SubjectCN);
        }
    }
}
