/*
 * Wraps every command in ICAO 9303 secure messaging, sends it through InternalContext, then checks
 * and decrypts the reply. Transmit and TransmitAsync run Wrap, the inner send and Unwrap in that
 * order. Wrap and Unwrap each advance the shared send sequence counter, so a command and its reply
 * use consecutive counter values, and two exchanges on one instance must not overlap. Subclasses
 * supply the block size, the cipher and the MAC: 3DES with 8-byte blocks and a retail MAC, or AES
 * with 16-byte blocks, an IV taken from the counter and a truncated CMAC.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UaidReader.Abstraction;
using UaidReader.Apdu;
using UaidReader.Common;
using UaidReader.Exceptions;
using UaidReader.Extensions;

namespace UaidReader.Implementation
{
    /// <summary>
    /// Secure messaging (ICAO 9303-11, 9.8) over the plain context under it.
    /// </summary>
    public abstract class CryptApduContext : IApduContext
    {
        /// <summary>
        /// The unprotected context that carries the wrapped APDUs; each subclass constructor sets
        /// it.
        /// </summary>
        public IApduContext InternalContext { get; protected set; }

        /// <summary>
        /// Send sequence counter, incremented before each command and each response.
        /// </summary>
        protected byte[] Ssc;

        /// <summary>
        /// The padding unit for the command header, the data and the AES MAC input: 8 for 3DES, 16
        /// for AES.
        /// </summary>
        protected abstract int BlockSize { get; }

        /// <summary>
        /// Encrypts padded data for the current SSC.
        /// </summary>
        protected abstract byte[] Encrypt(byte[] data);

        /// <summary>
        /// The inverse of Encrypt. Unwrap calls it after the response increment, so an AES IV comes
        /// from the response counter value.
        /// </summary>
        protected abstract byte[] Decrypt(byte[] data);

        /// <summary>
        /// The 8-byte MAC over the data, padded as the algorithm needs.
        /// </summary>
        protected abstract byte[] Mac(byte[] data);

        /// <summary>
        /// Wrap and Unwrap each increment Ssc, so one exchange advances the counter by two.
        /// </summary>
        public ApduResponse Transmit(ApduCommand command)
        {
            return Unwrap(InternalContext.Transmit(Wrap(command)));
        }

        public async Task<ApduResponse> TransmitAsync(ApduCommand command)
        {
            return Unwrap(await InternalContext.TransmitAsync(Wrap(command)));
        }

        /// <summary>
        /// Worked example: INS B0 (even), no data, Le 0x20 gives the objects 97 01 20. The MAC runs
        /// over Ssc, the padded header and those objects. The command sent has data 97 01 20 8E 08
        /// &lt;mac&gt; and Le 00.
        /// </summary>
        ApduCommand Wrap(ApduCommand command)
        {
            Increment();
            // Setting bits 0x0C in CLA marks secure messaging with an authenticated header
            // (ISO/IEC 7816-4).
            byte cla = (byte)(command.Cla | 0x0C);
            // The header is padded to a whole block so that the objects in the MAC input start on
            // a block boundary.
            byte[] header = Pad(new byte[] { cla, command.Ins, command.P1, command.P2 }, BlockSize);
            byte[] objects = new byte[0];
            // Null or empty data adds no data object.
            if (command.Data?.Length > 0)
            {
                byte[] encrypted = Encrypt(Pad(command.Data, BlockSize));
                // An even INS uses 87, whose value starts with the padding-indicator byte 01. An
                // odd INS uses 85, which carries the ciphertext alone.
                objects = (command.Ins & 1) == 0
                    ? Asn1.Utils.AddTag(0x87, new byte[] { 0x01 }.ConcatArray(encrypted))
                    : Asn1.Utils.AddTag(0x85, encrypted);
            }
            if (command.Le != null)
            {
                // Le travels as a one-byte 97 object.
                objects = objects.ConcatArray(new byte[] { 0x97, 0x01, command.Le.Value });
            }
            byte[] mac = Mac(Ssc.ConcatArray(header, objects));
            // Le 00 lets the card return the whole protected response.
            return new ApduCommand(cla, command.Ins, command.P1, command.P2, objects.ConcatArray(Asn1.Utils.AddTag(0x8E, mac)), 0x00);
        }

        ApduResponse Unwrap(ApduResponse response)
        {
            // The increment comes first, so the MAC check and the AES IV both use the response
            // counter value.
            Increment();
            if (response.RespLength == 0)
            {
                // An error may come back unprotected, a success may not.
                if (response.IsOk) throw new MrtdException("Secure messaging: unprotected response", response.Status);
                return response;
            }

            // The scan stops at the 8E object. macStart keeps the offset of the 8E object, so the
            // MAC covers every byte before it.
            byte[] buffer = response.Data;
            byte[] encrypted = null, status = null, mac = null;
            int offset = 0, macStart = buffer.Length;
            while (offset < buffer.Length && mac == null)
            {
                int start = offset, length = 0, tag = 0, @class = 0;
                // A parse failure ends the scan. If no 8E object was read by then, the MAC check
                // below throws.
                if (!Asn1.Utils.GetObject(buffer, ref offset, ref length, ref tag, ref @class)) break;
                byte[] value = buffer.TakeArray(offset, length);
                // The switch tests the first byte of each object, so any other tag is skipped.
                switch (buffer[start])
                {
                    // The first byte of an 87 value is the padding indicator and is dropped.
                    case 0x87: encrypted = value.TakeArray(1, value.Length - 1); break;
                    case 0x85: encrypted = value; break;
                    case 0x99: status = value; break;
                    case 0x8E: mac = value; macStart = start; break;
                }
                offset += length;
            }

            // A missing MAC or a MAC that differs throws. The expected MAC is computed over Ssc
            // followed by the bytes in front of 8E.
            if (mac == null || !mac.SequenceEqual(Mac(Ssc.ConcatArray(buffer.TakeArray(0, macStart)))))
            {
                throw new MrtdException("Secure messaging: wrong response MAC", response.Status);
            }

            // Data is null when the response has no 87 or 85 object.
            byte[] data = encrypted == null ? null : Unpad(Decrypt(encrypted));
            // A two-byte 99 object supplies the status. Otherwise the status words of the outer
            // response are kept.
            return status?.Length == 2 ? new ApduResponse(data, status) : new ApduResponse(data, response.SW1, response.SW2);
        }

        /// <summary>
        /// Big-endian increment by one with carry. For example, 00..00 FF becomes 00..01 00. All FF
        /// bytes wrap to all zeros.
        /// </summary>
        void Increment()
        {
            for (int i = Ssc.Length - 1; i >= 0 && ++Ssc[i] == 0; i--) { }
        }

        /// <summary>
        /// ISO/IEC 9797-1 padding method 2: 80 then zeros up to a whole block.
        /// </summary>
        internal static byte[] Pad(byte[] data, int blockSize)
        {
            // Example with 8-byte blocks: 5 bytes grow to 6 with 80, then to 8. Exactly 8 bytes
            // grow to 16, a whole extra block.
            return data.ConcatArray(new byte[] { 0x80 }).AlingArray((data.Length / blockSize + 1) * blockSize);
        }

        internal static byte[] Unpad(byte[] data)
        {
            // Trailing zeros are skipped, then one 80 is removed. If no 80 is found, the input
            // comes back unchanged, zeros included.
            int end = data.Length - 1;
            while (end >= 0 && data[end] == 0) end--;
            return end >= 0 && data[end] == 0x80 ? data.TakeArray(0, end) : data;
        }

        /// <summary>
        /// Key derivation (9303-11, 9.7.1): H(secret || counter), SHA-1 for 3DES and AES-128,
        /// SHA-256 for AES-192/256; 3DES keys get odd parity.
        /// </summary>
        internal static byte[] Kdf(byte[] secret, int counter, int keyLength, bool des = false)
        {
            byte[] key;
            // A key longer than 16 bytes needs SHA-256, because SHA-1 gives only 20 bytes. The
            // counter is written as four big-endian bytes, and only the low byte is set. This
            // class uses counters 1 (encryption) and 2 (MAC).
            using (IHash hash = keyLength > 16 ? Crypto.CreateSha256() : Crypto.CreateSha1())
            {
                key = hash.ComputeHash(secret.ConcatArray(new byte[] { 0, 0, 0, (byte)counter })).TakeArray(0, keyLength);
            }
            if (des) key.ParityCorrection();
            return key;
        }

        internal static byte[] TripleDes(bool encrypt, byte[] key, byte[] data)
        {
            using (ITripleDES des = Crypto.CreateTripleDes())
            {
                // Zero IV and no cipher padding, so the data must already be whole blocks; Wrap
                // pads it with Pad.
                des.Initialize(key, new byte[8], DesMode.CBC, PaddingMode.None);
                var output = new byte[data.Length];
                int count = encrypt ? des.Encrypt(data, 0, data.Length, output, 0) : des.Decrypt(data, 0, data.Length, output, 0);
                return output.TakeArray(0, count);
            }
        }

        internal static byte[] Aes(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            using (IAES aes = Crypto.CreateAes())
            {
                // The key size in bits follows from the key array: 16, 24 or 32 bytes give 128,
                // 192 or 256.
                aes.Initialize(key, iv, key.Length * 8);
                var output = new byte[data.Length];
                int count = encrypt ? aes.Encrypt(data, 0, data.Length, output, 0) : aes.Decrypt(data, 0, data.Length, output, 0);
                return output.TakeArray(0, count);
            }
        }

        internal static byte[] RetailMac(byte[] key, byte[] data)
        {
            using (IMAC mac = Crypto.CreateRMac())
            {
                return mac.Encrypt(key, data);
            }
        }

        internal static byte[] CMac(byte[] key, byte[] data)
        {
            using (IMAC mac = Crypto.CreateMac())
            {
                // The full CMAC is cut to its first 8 bytes, the length the 8E object carries.
                return mac.Encrypt(key, data).TakeArray(0, 8);
            }
        }
    }

    /// <summary>
    /// 3DES secure messaging: CBC with IV 0, retail MAC, 8-byte SSC.
    /// </summary>
    public class TripleDESSessionContext : CryptApduContext
    {
        /// <summary>
        /// Both keys come from Kdf (counters 1 and 2) or straight from the BAC constructor.
        /// </summary>
        readonly byte[] KeyEnc;
        readonly byte[] KeyMac;

        /// <summary>
        /// Keys from a key agreement secret (PACE, chip authentication), SSC = 0.
        /// </summary>
        public TripleDESSessionContext(IApduContext context, byte[] sharedSecret)
            : this(context, Kdf(sharedSecret, 1, 16, true), Kdf(sharedSecret, 2, 16, true), new byte[8])
        {
        }

        /// <summary>
        /// Session keys and SSC as BAC establishes them.
        /// </summary>
        public TripleDESSessionContext(IApduContext context, byte[] keyEnc, byte[] keyMac, byte[] ssc)
        {
            // The ssc array is stored, not copied, so Increment advances the caller's array in
            // place.
            InternalContext = context;
            KeyEnc = keyEnc;
            KeyMac = keyMac;
            Ssc = ssc;
        }

        protected override int BlockSize => 8;
        protected override byte[] Encrypt(byte[] data) => TripleDes(true, KeyEnc, data);
        protected override byte[] Decrypt(byte[] data) => TripleDes(false, KeyEnc, data);
        protected override byte[] Mac(byte[] data) => RetailMac(KeyMac, data);
    }

    /// <summary>
    /// AES secure messaging: CBC with IV = E(KSenc, SSC), CMAC truncated to 8 bytes, 16-byte SSC.
    /// </summary>
    public class AESSessionContext : CryptApduContext
    {
        readonly byte[] KeyEnc;
        readonly byte[] KeyMac;

        /// <summary>
        /// keyLength in bytes (16, 24 or 32); keys from the shared secret, SSC = 0.
        /// </summary>
        public AESSessionContext(IApduContext context, int keyLength, byte[] sharedSecret)
        {
            InternalContext = context;
            KeyEnc = Kdf(sharedSecret, 1, keyLength);
            KeyMac = Kdf(sharedSecret, 2, keyLength);
            Ssc = new byte[16];
        }

        /// <summary>
        /// The IV is recomputed on every Encrypt or Decrypt as KSenc applied to the current 16-byte
        /// Ssc.
        /// </summary>
        byte[] Iv => Aes(true, KeyEnc, null, Ssc);

        protected override int BlockSize => 16;
        protected override byte[] Encrypt(byte[] data) => Aes(true, KeyEnc, Iv, data);
        protected override byte[] Decrypt(byte[] data) => Aes(false, KeyEnc, Iv, data);
        /// <summary>
        /// Here the MAC input gets padding method 2 added before the CMAC is computed.
        /// </summary>
        protected override byte[] Mac(byte[] data) => CMac(KeyMac, Pad(data, BlockSize));
    }
}
