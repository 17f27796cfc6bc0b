// Stand-in tool (card maker for the virtual chip): the keys it makes each run (nothing is committed),
// X.509 certificates (CSCA -> Document Signer, DSTU signer, record signer), CMS signatures and the
// card-verifiable certificates (CVCA -> DV -> terminal) for terminal authentication.
using System;
using System.Collections;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.TeleTrust;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace CardMaker
{
    public static class Pki
    {
        public static readonly SecureRandom Random = new SecureRandom();
        public static readonly X9ECParameters Brainpool = TeleTrusTNamedCurves.GetByName("brainpoolP256r1");
        static readonly ECDomainParameters BrainpoolDomain = new ECDomainParameters(Brainpool.Curve, Brainpool.G, Brainpool.N, Brainpool.H);
        public const string TaEcdsaSha256 = "0.4.0.127.0.7.2.2.2.2.3";

        // RFC 5114 1024-bit MODP group with 160-bit prime order subgroup (chip authentication DH).
        public static readonly BigInteger DhP = new BigInteger("B10B8F96A080E01DDE92DE5EAE5D54EC52C99FBCFB06A3C69A6A9DCA52D23B616073E28675A23D189838EF1E2EE652C013ECB4AEA906112324975C3CD49B83BFACCBDD7D90C4BD7098488E9C219A73724EFFD6FAE5644738FAA31A4FF55BCCC0A151AF5F0DC8B4BD45BF37DF365C1A65E68CFDA76D4DA708DF1FB2BC2E4A4371", 16);
        public static readonly BigInteger DhG = new BigInteger("A4D1CBD5C3FD34126765A442EFB99905F8104DD258AC507FD6406CFF14266D31266FEA1E5C41564B777E690F5504F213160217B4B01B886A5E91547F9E2749F4D7FBD7D3B9A92EE1909D0D2263F80A76A6A24C087A091F531DBF0A0169B6A28AD662A4D18E73AFA32D779D5918D08BC8858F4DCEF97C2A24855E6EEB22B3B2E5", 16);
        public static readonly BigInteger DhQ = new BigInteger("F518AA8781A8DF278ABA4E7D64B7CB9D49462353", 16);

        public static AsymmetricCipherKeyPair EcKey(bool brainpool = false)
        {
            var gen = new ECKeyPairGenerator();
            if (brainpool) gen.Init(new ECKeyGenerationParameters(BrainpoolDomain, Random));
            else gen.Init(new ECKeyGenerationParameters(X9ObjectIdentifiers.Prime256v1, Random));
            return gen.GenerateKeyPair();
        }

        /// <summary>An X.509 certificate; self-signed when issuer is null.</summary>
        public static X509Certificate Certificate(string subject, AsymmetricCipherKeyPair key, X509Certificate issuer, AsymmetricKeyParameter issuerKey, bool ca, byte[] serial = null)
        {
            var gen = new X509V3CertificateGenerator();
            var name = new X509Name(subject);
            gen.SetSerialNumber(new BigInteger(1, serial ?? new byte[] { 0x10 }.Concat(Bytes(7)).ToArray()));
            gen.SetSubjectDN(name);
            gen.SetIssuerDN(issuer?.SubjectDN ?? name);
            gen.SetNotBefore(DateTime.UtcNow.Date.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.Date.AddYears(10));
            gen.SetPublicKey(key.Public);
            gen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(ca ? KeyUsage.KeyCertSign | KeyUsage.CrlSign : KeyUsage.DigitalSignature));
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", issuerKey ?? key.Private, Random));
        }

        public static byte[] Bytes(int n)
        {
            var b = new byte[n];
            Random.NextBytes(b);
            return b;
        }

        /// <summary>CMS SignedData (DER ContentInfo) with the signer certificate and signingTime.</summary>
        public static byte[] Cms(string contentType, byte[] content, X509Certificate signer, AsymmetricKeyParameter key)
        {
            var gen = new CmsSignedDataGenerator();
            gen.AddSigner(key, signer, CmsSignedGenerator.DigestSha256);
            gen.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new ArrayList { signer })));
            var signed = gen.Generate(contentType, new CmsProcessableByteArray(content), true);
            return signed.ContentInfo.GetEncoded(Asn1Encodable.Der);
        }

        /// <summary>DER ECDSA-Sig-Value with SHA-256.</summary>
        public static byte[] SignDer(AsymmetricKeyParameter key, byte[] data)
        {
            var signer = SignerUtilities.GetSigner("SHA256WITHECDSA");
            signer.Init(true, key);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }

        /// <summary>ECDSA with SHA-256 as plain r||s (TR-03111), as CV certificates and TA use.</summary>
        public static byte[] SignPlain(BigInteger privateKey, byte[] data)
        {
            var digest = new Sha256Digest();
            var hash = new byte[32];
            digest.BlockUpdate(data, 0, data.Length);
            digest.DoFinal(hash, 0);
            var signer = new ECDsaSigner();
            signer.Init(true, new ParametersWithRandom(new ECPrivateKeyParameters(privateKey, BrainpoolDomain), Random));
            var rs = signer.GenerateSignature(hash);
            return Fixed(rs[0], 32).Concat(Fixed(rs[1], 32)).ToArray();
        }

        public static byte[] Fixed(BigInteger v, int len)
        {
            var b = v.ToByteArrayUnsigned();
            return new byte[Math.Max(0, len - b.Length)].Concat(b).ToArray();
        }

        public static byte[] Point(AsymmetricCipherKeyPair key) => ((ECPublicKeyParameters)key.Public).Q.Normalize().GetEncoded(false);

        public static BigInteger Private(AsymmetricCipherKeyPair key) => ((ECPrivateKeyParameters)key.Private).D;

        static byte[] CvDate(DateTime d) => new[] { d.Year % 100 / 10, d.Year % 10, d.Month / 10, d.Month % 10, d.Day / 10, d.Day % 10 }.Select(x => (byte)x).ToArray();

        /// <summary>
        /// A CV certificate 7F21 {7F4E body, 5F37 signature}; the CVCA's key carries the domain
        /// parameters. role: 0xC0 CVCA, 0x80 DV (official domestic), 0x00 inspection system.
        /// </summary>
        public static byte[] CvCertificate(string car, string chr, AsymmetricCipherKeyPair key, BigInteger signerKey, byte role)
        {
            var q = Point(key);
            byte[] pub = role == 0xC0
                ? Der.T(0x7F49, Der.Oid(TaEcdsaSha256), Der.T(0x81, Fixed(Brainpool.Curve.Field.Characteristic, 32)),
                    Der.T(0x82, Fixed(Brainpool.Curve.A.ToBigInteger(), 32)), Der.T(0x83, Fixed(Brainpool.Curve.B.ToBigInteger(), 32)),
                    Der.T(0x84, Brainpool.G.GetEncoded(false)), Der.T(0x85, Fixed(Brainpool.N, 32)), Der.T(0x86, q), Der.T(0x87, new byte[] { 1 }))
                : Der.T(0x7F49, Der.Oid(TaEcdsaSha256), Der.T(0x86, q));
            var body = Der.T(0x7F4E,
                Der.T(0x5F29, new byte[] { 0 }),
                Der.T(0x42, Der.S(car)),
                pub,
                Der.T(0x5F20, Der.S(chr)),
                Der.T(0x7F4C, Der.Oid("0.4.0.127.0.7.3.1.2.1"), Der.T(0x53, new byte[] { (byte)(role | 0x01) })),
                Der.T(0x5F25, CvDate(DateTime.UtcNow.Date.AddDays(-1))),
                Der.T(0x5F24, CvDate(DateTime.UtcNow.Date.AddYears(3))));
            return Der.T(0x7F21, body, Der.T(0x5F37, SignPlain(signerKey, body)));
        }
    }
}
