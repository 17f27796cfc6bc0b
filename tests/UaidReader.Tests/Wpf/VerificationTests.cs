/*
 * Tests verification by building signed data locally with BouncyCastle and checking the ValidState
 * that VerificationContext and MatchContext report. The constructor creates three EC P-256 key
 * pairs and a self-signed CA, and only that CA goes into TestStorage. It also makes a signer
 * certificate issued by that CA and an "unknown" certificate under a foreign issuer. Both
 * certificates hold the same signer public key, so Unknown signatures are mathematically valid and
 * only the certificate chain can fail. Cms and Record sign with signerKey, and Change flips one
 * bit in the finished encoding to produce the ChangedData case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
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
        /// <summary>
        /// A byte[] selector matches when the serial's unsigned big-endian bytes end with id. For
        /// serial 0x01020A0B the bytes are {01,02,0A,0B}: reversing, taking 2 and reversing again
        /// gives {0A,0B}, which equals RecordKeyId. The CA's serial 1 gives {01}, which differs in
        /// length and never matches a two-byte id. Any other selector type returns every
        /// certificate.
        /// </summary>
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
        /// <summary>
        /// Equals the last two bytes of the signer's serial 0x01020A0B, so TestStorage.GetMatches
        /// finds the signer by this id.
        /// </summary>
        private static readonly byte[] RecordKeyId = { 0x0A, 0x0B };

        private readonly TestStorage storage = new TestStorage();
        private readonly AsymmetricCipherKeyPair caKey = NewKey(), otherCaKey = NewKey(), signerKey = NewKey();
        private readonly X509Certificate ca, signer, unknownSigner;

        public VerificationTests()
        {
            // The crypto provider is a static shared by every test, so it is assigned only when
            // still null.
            UaidReader.Crypto.Provider ??= new UaidReader.Implementation.CryptoProvider();
            ca = Certificate("CN=Test CSCA, O=Test", caKey.Public, "CN=Test CSCA, O=Test", caKey.Private, 1);
            storage.Add(ca);
            signer = Certificate("CN=Test Signer, O=Test Org, SERIALNUMBER=12345678", signerKey.Public, "CN=Test CSCA, O=Test", caKey.Private, 0x01020A0B);
            // Same public key as signer but issued under "Other CA" by otherCaKey, and never added
            // to storage, so no stored CA vouches for it.
            unknownSigner = Certificate("CN=Test Signer, O=Test Org", signerKey.Public, "CN=Other CA", otherCaKey.Private, 0x01020A0C);
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            var gen = GeneratorUtilities.GetKeyPairGenerator("ECDSA");
            gen.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, Random));
            return gen.GenerateKeyPair();
        }

        /// <summary>
        /// Validity runs from one day before to one day after now, so certificates are valid while
        /// the tests run. Signing with issuerKey makes issuer-to-subject verification depend on
        /// passing the matching issuer key.
        /// </summary>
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
            // Unknown still signs with signerKey.Private, so the CMS signature itself verifies and
            // only the certificate chain can fail.
            var crt = who == Signer.Unknown ? unknownSigner : signer;
            var gen = new CmsSignedDataGenerator();
            gen.AddSigner(signerKey.Private, crt, CmsSignedGenerator.DigestSha256);
            gen.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { crt })));
            // The third argument true encapsulates the content, so Change can find and alter it
            // inside the encoding.
            var cms = gen.Generate(contentType, new CmsProcessableByteArray(content), true).GetEncoded();
            if (who == Signer.ChangedData)
                Change(cms, content);
            return cms;
        }

        /// <summary>
        /// Flips the low bit of the last byte of the first occurrence of part in buffer. For "DSTU
        /// signed data" the final 'a' (0x61) becomes 0x60, so the content no longer matches the
        /// signed digest.
        /// </summary>
        private static void Change(byte[] buffer, byte[] part)
        {
            for (int i = 0; ; i++)
                if (buffer.Skip(i).Take(part.Length).SequenceEqual(part)) { buffer[i + part.Length - 1] ^= 1; return; }
        }

        [Theory]
        [InlineData(Signer.Good, ValidState.Verified)]
        [InlineData(Signer.ChangedData, ValidState.Error)]
        [InlineData(Signer.Unknown, ValidState.Error)]
        public async Task Dg13SignerIsChecked(Signer who, ValidState expected)
        {
            var cms = Cms(who, CmsSignedGenerator.Data, Encoding.UTF8.GetBytes("DSTU signed data"));

            var info = await new VerificationContext(storage).LoadDstuAsync(cms);

            Assert.Equal(expected, info.State);
            // The error text is expected to be non-empty exactly when the state is Error.
            Assert.Equal(expected == ValidState.Error, !string.IsNullOrEmpty(info.Error));
            if (who == Signer.Good)
            {
                // The signer's SERIALNUMBER attribute "12345678" is expected to come back as
                // SubjectEDRPOUCode.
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
            // Only the DER encoding of the notation sequence is signed, not the tag, algorithm or
            // signature fields.
            var bytes = notation.GetEncoded();
            sig.BlockUpdate(bytes, 0, bytes.Length);
            var record = new DerApplicationSpecific(tag, new Asn1EncodableVector(notation,
                new AlgorithmIdentifier(Org.BouncyCastle.Asn1.X9.X9ObjectIdentifiers.ECDsaWithSha256), new DerBitString(sig.GenerateSignature()))).GetEncoded();
            if (who == Signer.ChangedData)
                Change(record, Encoding.UTF8.GetBytes("KHRESHCHATYK"));
            return record;
        }

        [Theory]
        [InlineData(0x20, Signer.Good, ValidState.Verified)]
        [InlineData(0x21, Signer.ChangedData, ValidState.Error)]
        [InlineData(0x20, Signer.Unknown, ValidState.Error)]
        public async Task RecordSignatureIsCheckedWithStorageCertificate(int sfi, Signer who, ValidState expected)
        {
            // The signer's certificate is found by the trailing bytes of its serial number.
            storage.Add(signer);
            // The Unknown case uses id {0A,0C}, the tail of unknownSigner's serial. That
            // certificate is not in storage, so no certificate is found and SubjectCN is expected
            // to be null.
            var record = Record(sfi, who, who == Signer.Unknown ? new byte[] { 0x0A, 0x0C } : RecordKeyId);

            var info = await new VerificationContext(storage).VerifyDataGroupAsync(sfi, record);

            Assert.Equal(expected, info.State);
            Assert.Equal(who == Signer.Unknown ? null : "Test Signer", info.SubjectCN);
        }
        /// <summary>
        /// Builds a minimal hash table: version 0, a sequence holding the hash algorithm OID, then
        /// one (data group number, hash) entry.
        /// </summary>
        private static byte[] Lds(string hashOid, int dg, byte[] hash) => new DerSequence(new DerInteger(0),
            new DerSequence(new DerObjectIdentifier(hashOid)),
            new DerSequence(new DerSequence(new DerInteger(dg), new DerOctetString(hash)))).GetEncoded();

        [Theory]
        [InlineData(Signer.Good, false, ValidState.Verified)]
        [InlineData(Signer.Good, true, ValidState.Error)]
        [InlineData(Signer.Unknown, false, ValidState.Error)]
        public async Task DataGroupIsCheckedAgainstSod(Signer who, bool changeDg, ValidState expected)
        {
            var dg1 = Encoding.ASCII.GetBytes("a\u0005_\u001f\u0002P<");
            // The hash is taken over dg1 before any change, so changing dg1 later makes the stored
            // hash mismatch.
            var sod = Cms(who, "2.23.136.1.1.1", Lds("2.16.840.1.101.3.4.2.1", 1, SHA256.HashData(dg1)));
            var context = new VerificationContext(storage);

            // The SOD's own state depends only on the signer. The data group's later state
            // combines that result with the hash comparison.
            Assert.Equal(who == Signer.Good ? ValidState.Verified : ValidState.Error, (await context.LoadSodAsync(sod)).State);
            if (changeDg)
                dg1[4] ^= 1;
            var info = await context.VerifyDataGroupAsync(SFI.DataGroup1, dg1);

            Assert.Equal(expected, info.State);
            // Matching compares hashes only. For Unknown with an unchanged dg1 it is still true,
            // even though the state is Error.
            Assert.Equal(!changeDg, await context.MatchDataGroupAsync(SFI.DataGroup1, dg1));
        }

        [Theory]
        [InlineData("2.16.840.1.101.3.4.2.1", 2, false, false)]
        [InlineData("1.3.14.3.2.26", 1, false, true)]
        public async Task MatchContextComparesHashes(string hashOid, int sfi, bool change, bool expected)
        {
            var data = Encoding.ASCII.GetBytes("DG1 file");
            var hash = hashOid == "1.3.14.3.2.26" ? SHA1.HashData(data) : SHA256.HashData(data);
            var match = MatchContext.Parse(new MemoryStream(Lds(hashOid, 1, hash)));
            if (change)
                data[0] ^= 1;

            Assert.Equal(expected, await match.MatchAsync(sfi, data));
        }
    }
}
