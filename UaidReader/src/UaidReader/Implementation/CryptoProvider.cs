/*
 * Implements the crypto interface on BouncyCastle: block ciphers, hashes, MACs and two
 * key-agreement generators. All of them draw randomness from one shared SecureRandom unless a test
 * sets RandomOverride for the current async flow. The DH and ECDH generators keep their private
 * key and generator between calls. GenerateKey() must therefore run before Compute or the mapping
 * overload, and the mapping overload replaces the generator before it makes a new key pair.
 * PaceFactory follows that order for generic mapping.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Org.BouncyCastle.Asn1.TeleTrust;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using UaidReader.Abstraction;
using UaidReader.Common;
using UaidReader.Extensions;

namespace UaidReader.Implementation
{
    /// <summary>
    /// ICryptoProvider on Portable.BouncyCastle.
    /// </summary>
    public class CryptoProvider : ICryptoProvider
    {
        /// <summary>
        /// Used whenever RandomOverride holds no value in the current async flow.
        /// </summary>
        static readonly SecureRandom DefaultRandom = new SecureRandom();

        /// <summary>
        /// Lets a test replay published examples with their fixed "random" values.
        /// </summary>
        internal static readonly AsyncLocal<SecureRandom> RandomOverride = new AsyncLocal<SecureRandom>();

        /// <summary>
        /// RFC 5114, 2.1: 1024-bit MODP group with 160-bit prime order subgroup.
        /// </summary>
        static readonly DHParameters Rfc5114_1024_160 = new DHParameters(
            new BigInteger("B10B8F96A080E01DDE92DE5EAE5D54EC52C99FBCFB06A3C69A6A9DCA52D23B616073E28675A23D189838EF1E2EE652C013ECB4AEA906112324975C3CD49B83BFACCBDD7D90C4BD7098488E9C219A73724EFFD6FAE5644738FAA31A4FF55BCCC0A151AF5F0DC8B4BD45BF37DF365C1A65E68CFDA76D4DA708DF1FB2BC2E4A4371", 16),
            new BigInteger("A4D1CBD5C3FD34126765A442EFB99905F8104DD258AC507FD6406CFF14266D31266FEA1E5C41564B777E690F5504F213160217B4B01B886A5E91547F9E2749F4D7FBD7D3B9A92EE1909D0D2263F80A76A6A24C087A091F531DBF0A0169B6A28AD662A4D18E73AFA32D779D5918D08BC8858F4DCEF97C2A24855E6EEB22B3B2E5", 16),
            new BigInteger("F518AA8781A8DF278ABA4E7D64B7CB9D49462353", 16));

        /// <summary>
        /// Because RandomOverride is AsyncLocal, an override set in one async flow leaves the
        /// source seen by other flows unchanged.
        /// </summary>
        internal static SecureRandom Random => RandomOverride.Value ?? DefaultRandom;

        internal static byte[] NextBytes(int count)
        {
            var bytes = new byte[count];
            Random.NextBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Each factory call returns a new wrapper. Hash wrappers get their own digest at once,
        /// while cipher and MAC wrappers keep a delegate and build a fresh engine on each
        /// Initialize or Encrypt.
        /// </summary>
        public ITripleDES CreateTripleDes() => new BlockCipher(() => new DesEdeEngine());
        public IDES CreateDes() => new BlockCipher(() => new DesEngine());
        public IAES CreateAes() => new BlockCipher(() => new AesEngine());
        public IHash CreateSha1() => new Hash(new Sha1Digest());
        public IHash CreateSha256() => new Hash(new Sha256Digest());
        public IMAC CreateMac() => new Mac(() => new CMac(new AesEngine()));
        /// <summary>
        /// ISO 9797-1 MAC algorithm 3 (the retail MAC) over single DES, padding with ISO/IEC 7816-4
        /// (0x80 followed by zero bytes).
        /// </summary>
        public IMAC CreateRMac() => new Mac(() => new ISO9797Alg3Mac(new DesEngine(), new ISO7816d4Padding()));
        public IDHGenerator CreateDH() => new DHGenerator(Rfc5114_1024_160);
        public IDHGenerator CreateECDH() => new ECDHGenerator(TeleTrusTNamedCurves.GetByName("brainpoolP256r1"));
        /// <summary>
        /// Same brainpoolP256r1 curve as CreateECDH; it matches the domain parameter 13 that
        /// PaceFactory requires in EF.CardAccess.
        /// </summary>
        public IDHGenerator CreateECDH_PACE() => new ECDHGenerator(TeleTrusTNamedCurves.GetByName("brainpoolP256r1"));

        /// <summary>
        /// A private key in [1, n-1].
        /// </summary>
        internal static BigInteger PrivateKey(BigInteger n)
        {
            BigInteger d;
            do
            {
                // Draws as many bytes as n needs (32 for a 256-bit order) and reads them as a
                // non-negative number. It retries until 0 < d < n, which rejects out-of-range
                // values instead of reducing them, so the key carries no modular bias.
                d = new BigInteger(1, NextBytes((n.BitLength + 7) / 8));
            }
            while (d.SignValue == 0 || d.CompareTo(n) >= 0);
            return d;
        }

        /// <summary>
        /// Serves 3DES, DES and AES alike. Initialize only records the key, IV, mode and padding,
        /// and every Encrypt or Decrypt reinitializes the cipher, so each call is a complete
        /// operation that starts again from the stored IV.
        /// </summary>
        class BlockCipher : ITripleDES, IDES, IAES
        {
            readonly Func<IBlockCipher> Engine;
            IBufferedCipher Cipher;
            ICipherParameters Parameters;

            public BlockCipher(Func<IBlockCipher> engine)
            {
                Engine = engine;
            }

            void Init(byte[] key, byte[] iv, DesMode mode, PaddingMode padding)
            {
                IBlockCipher cipher = Engine();
                Parameters = new KeyParameter(key);
                if (mode == DesMode.CBC)
                {
                    // In CBC mode a missing IV becomes a zero block of the engine's size: 8 bytes
                    // for DES and 3DES, 16 for AES.
                    Parameters = new ParametersWithIV(Parameters, iv ?? new byte[cipher.GetBlockSize()]);
                    cipher = new CbcBlockCipher(cipher);
                }
                // Without PKCS7 padding the input must be a whole number of blocks, or DoFinal
                // fails.
                Cipher = padding == PaddingMode.PKCS7 ? new PaddedBufferedBlockCipher(cipher, new Pkcs7Padding()) : new BufferedBlockCipher(cipher);
            }

            public void Initialize(byte[] key, byte[] iv, DesMode desMode, PaddingMode paddingMode = PaddingMode.PKCS7) => Init(key, iv, desMode, paddingMode);
            public void Initialize(byte[] key, DesMode desMode, PaddingMode paddingMode = PaddingMode.PKCS7) => Init(key, null, desMode, paddingMode);
            /// <summary>
            /// This overload ignores keySize and always selects CBC without padding.
            /// </summary>
            public void Initialize(byte[] key, byte[] iv, int keySize) => Init(key, iv, DesMode.CBC, PaddingMode.None);

            int Process(bool encrypt, byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
            {
                Cipher.Init(encrypt, Parameters);
                int count = Cipher.ProcessBytes(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
                // Returns the total number of bytes written. With PKCS7 encryption a full block of
                // padding is added when the input is already aligned, so 16 bytes of AES input
                // give 32.
                return count + Cipher.DoFinal(outputBuffer, outputOffset + count);
            }

            public int Encrypt(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) => Process(true, inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            public int Decrypt(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) => Process(false, inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            public void Dispose() { }
        }

        class Hash : IHash
        {
            readonly IDigest Digest;

            public Hash(IDigest digest)
            {
                Digest = digest;
            }

            public byte[] ComputeHash(byte[] buffer)
            {
                var result = new byte[Digest.GetDigestSize()];
                // The digest is reset before each use, so one wrapper can hash many buffers and
                // each result is independent of earlier calls.
                Digest.Reset();
                Digest.BlockUpdate(buffer, 0, buffer.Length);
                Digest.DoFinal(result, 0);
                return result;
            }

            public void Dispose() { }
        }

        class Mac : IMAC
        {
            readonly Func<IMac> Create;

            public Mac(Func<IMac> create)
            {
                Create = create;
            }

            public byte[] Encrypt(byte[] key, byte[] data)
            {
                // A fresh MAC engine per call, so no state carries over from one message to the
                // next.
                IMac mac = Create();
                mac.Init(new KeyParameter(key));
                mac.BlockUpdate(data, 0, data.Length);
                // CMAC over AES gives 16 bytes and the ISO 9797 algorithm 3 MAC gives 8, their
                // block sizes.
                var result = new byte[mac.GetMacSize()];
                mac.DoFinal(result, 0);
                return result;
            }

            public void Dispose() { }
        }

        /// <summary>
        /// Diffie-Hellman over a prime group; public keys and secrets have the length of p.
        /// </summary>
        class DHGenerator : IDHGenerator
        {
            readonly DHParameters Group;
            BigInteger G;
            BigInteger X;

            public DHGenerator(DHParameters group)
            {
                Group = group;
                G = group.G;
            }

            /// <summary>
            /// ToByteArrayUnsigned drops leading zero bytes, and the value is brought back to the
            /// length of p, 128 bytes for the 1024-bit group.
            /// </summary>
            byte[] Encode(BigInteger value) => value.ToByteArrayUnsigned().AlingArray((Group.P.BitLength + 7) / 8, true);

            public byte[] GenerateKey()
            {
                // The exponent is drawn below the subgroup order q, not below p.
                X = PrivateKey(Group.Q);
                return Encode(G.ModPow(X, Group.P));
            }

            /// <summary>
            /// Generic mapping: g' = g^s * h with h = PK^x.
            /// </summary>
            public byte[] GenerateKey(byte[] pubKey, byte[] bnNonce)
            {
                // Uses the exponent X of the preceding GenerateKey() call. The mapped generator
                // stays in G, so later calls to GenerateKey() work in the mapped group.
                BigInteger h = new BigInteger(1, pubKey).ModPow(X, Group.P);
                G = G.ModPow(new BigInteger(1, bnNonce), Group.P).Multiply(h).Mod(Group.P);
                return GenerateKey();
            }

            /// <summary>
            /// Shared secret with the most recently generated exponent.
            /// </summary>
            public byte[] Compute(byte[] pubKey) => Encode(new BigInteger(1, pubKey).ModPow(X, Group.P));

            public void Dispose() { }
        }

        /// <summary>
        /// ECDH; public keys are uncompressed points 04||X||Y, the secret is the X coordinate.
        /// </summary>
        class ECDHGenerator : IDHGenerator
        {
            readonly X9ECParameters Curve;
            ECPoint G;
            BigInteger D;

            public ECDHGenerator(X9ECParameters curve)
            {
                Curve = curve;
                G = curve.G;
            }

            ECPoint Decode(byte[] pubKey)
            {
                // A BIT STRING value may still carry its unused-bits byte.
                if (pubKey.Length % 2 == 0 && pubKey[0] == 0)
                {
                    pubKey = pubKey.TakeArray(1, pubKey.Length - 1);
                }
                // Example: a 66-byte value 00 04 X Y loses its first byte and becomes the 65-byte
                // point 04 X Y. An uncompressed point has odd length and passes unchanged.
                return Curve.Curve.DecodePoint(pubKey);
            }

            public byte[] GenerateKey()
            {
                D = PrivateKey(Curve.N);
                // The point is normalized to affine coordinates before encoding; uncompressed
                // encoding on brainpoolP256r1 gives 65 bytes.
                return G.Multiply(D).Normalize().GetEncoded(false);
            }

            /// <summary>
            /// Generic mapping: G' = s*G + H with H = d*PK.
            /// </summary>
            public byte[] GenerateKey(byte[] pubKey, byte[] bnNonce)
            {
                ECPoint h = Decode(pubKey).Multiply(D);
                // The nonce scales the curve's base point, not the current G, and the result
                // becomes G for the new key pair made next.
                G = Curve.G.Multiply(new BigInteger(1, bnNonce)).Add(h).Normalize();
                return GenerateKey();
            }

            /// <summary>
            /// Returns the affine X coordinate, 32 bytes on brainpoolP256r1, computed with the
            /// latest private key D.
            /// </summary>
            public byte[] Compute(byte[] pubKey) => Decode(pubKey).Multiply(D).Normalize().AffineXCoord.GetEncoded();

            public void Dispose() { }
        }
    }
}
