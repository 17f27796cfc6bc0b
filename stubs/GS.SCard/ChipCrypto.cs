// Stand-in for the card reader device: the virtual chip's own cryptography (BouncyCastle), written
// apart from the reader's classes so that the two check each other.
using System;
using System.Linq;
using Org.BouncyCastle.Asn1.TeleTrust;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;

namespace GS.SCard
{
    internal enum Cipher { TripleDes, Aes128, Aes256 }

    internal static class ChipCrypto
    {
        internal static readonly SecureRandom Random = new SecureRandom();
        internal static readonly X9ECParameters Curve = TeleTrusTNamedCurves.GetByName("brainpoolP256r1");
        // RFC 5114 1024-bit MODP group with 160-bit prime order subgroup.
        internal static readonly DHParameters DhGroup = new DHParameters(
            new BigInteger("B10B8F96A080E01DDE92DE5EAE5D54EC52C99FBCFB06A3C69A6A9DCA52D23B616073E28675A23D189838EF1E2EE652C013ECB4AEA906112324975C3CD49B83BFACCBDD7D90C4BD7098488E9C219A73724EFFD6FAE5644738FAA31A4FF55BCCC0A151AF5F0DC8B4BD45BF37DF365C1A65E68CFDA76D4DA708DF1FB2BC2E4A4371", 16),
            new BigInteger("A4D1CBD5C3FD34126765A442EFB99905F8104DD258AC507FD6406CFF14266D31266FEA1E5C41564B777E690F5504F213160217B4B01B886A5E91547F9E2749F4D7FBD7D3B9A92EE1909D0D2263F80A76A6A24C087A091F531DBF0A0169B6A28AD662A4D18E73AFA32D779D5918D08BC8858F4DCEF97C2A24855E6EEB22B3B2E5", 16),
            new BigInteger("F518AA8781A8DF278ABA4E7D64B7CB9D49462353", 16));

        internal static byte[] RandomBytes(int n)
        {
            var b = new byte[n];
            Random.NextBytes(b);
            return b;
        }

        internal static byte[] Hash(IDigest digest, params byte[][] parts)
        {
            foreach (var p in parts) digest.BlockUpdate(p, 0, p.Length);
            var res = new byte[digest.GetDigestSize()];
            digest.DoFinal(res, 0);
            return res;
        }

        /// <summary>ICAO 9303-11 key derivation: H(K || counter), cut to the key length.</summary>
        internal static byte[] Kdf(byte[] k, int counter, Cipher cipher)
        {
            var c = new byte[] { 0, 0, 0, (byte)counter };
            if (cipher == Cipher.Aes256) return Hash(new Sha256Digest(), k, c);
            return Hash(new Sha1Digest(), k, c).Take(16).ToArray();
        }

        internal static int BlockSize(Cipher cipher) => cipher == Cipher.TripleDes ? 8 : 16;

        internal static byte[] Pad(byte[] data, int block)
        {
            int n = (data.Length / block + 1) * block;
            var res = new byte[n];
            Buffer.BlockCopy(data, 0, res, 0, data.Length);
            res[data.Length] = 0x80;
            return res;
        }

        internal static byte[] Unpad(byte[] data)
        {
            int i = data.Length - 1;
            while (i >= 0 && data[i] == 0) i--;
            return i >= 0 && data[i] == 0x80 ? data.Take(i).ToArray() : data;
        }

        static IBlockCipher Engine(Cipher cipher) => cipher == Cipher.TripleDes ? new DesEdeEngine() : (IBlockCipher)new AesEngine();

        internal static byte[] Crypt(bool encrypt, Cipher cipher, byte[] key, byte[] iv, byte[] data)
        {
            var cbc = new CbcBlockCipher(Engine(cipher));
            cbc.Init(encrypt, new ParametersWithIV(new KeyParameter(key), iv ?? new byte[BlockSize(cipher)]));
            var res = new byte[data.Length];
            for (int i = 0; i < data.Length; i += cbc.GetBlockSize()) cbc.ProcessBlock(data, i, res, i);
            return res;
        }

        internal static byte[] EncryptBlock(byte[] key, byte[] block)
        {
            var aes = new AesEngine();
            aes.Init(true, new KeyParameter(key));
            var res = new byte[16];
            aes.ProcessBlock(block, 0, res, 0);
            return res;
        }

        /// <summary>Retail MAC (3DES) or CMAC (AES) over data already padded, 8 bytes.</summary>
        internal static byte[] Mac(Cipher cipher, byte[] key, byte[] data)
        {
            IMac mac = cipher == Cipher.TripleDes ? new ISO9797Alg3Mac(new DesEngine()) : (IMac)new CMac(new AesEngine(), 64);
            mac.Init(new KeyParameter(key));
            mac.BlockUpdate(data, 0, data.Length);
            var res = new byte[mac.GetMacSize()];
            mac.DoFinal(res, 0);
            return res.Take(8).ToArray();
        }

        internal static byte[] Unsigned(BigInteger v, int len)
        {
            var b = v.ToByteArrayUnsigned();
            if (b.Length >= len) return b;
            var res = new byte[len];
            Buffer.BlockCopy(b, 0, res, len - b.Length, b.Length);
            return res;
        }

        internal static ECPoint Point(byte[] encoded) => Curve.Curve.DecodePoint(encoded);

        internal static byte[] Encode(ECPoint p) => p.Normalize().GetEncoded(false);

        internal static BigInteger RandomScalar() => new BigInteger(Curve.N.BitLength, Random).Mod(Curve.N.Subtract(BigInteger.One)).Add(BigInteger.One);

        /// <summary>ECDSA with SHA-256, signature as plain r||s (TR-03111).</summary>
        internal static bool VerifyPlain(ECPoint key, byte[] data, byte[] signature)
        {
            if (signature == null || signature.Length == 0 || signature.Length % 2 != 0) return false;
            var signer = new ECDsaSigner();
            signer.Init(false, new ECPublicKeyParameters(key, new ECDomainParameters(Curve.Curve, Curve.G, Curve.N, Curve.H)));
            int h = signature.Length / 2;
            return signer.VerifySignature(Hash(new Sha256Digest(), data),
                new BigInteger(1, signature, 0, h), new BigInteger(1, signature, h, h));
        }
    }
}
