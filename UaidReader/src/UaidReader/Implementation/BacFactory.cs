/*
 * Runs Basic Access Control against the chip and returns a Triple-DES secure-messaging context for
 * the rest of the session. Encryption and MAC keys come from a SHA-1 digest of the MRZ
 * information. The chip's challenge is answered with an encrypted, MAC-protected block holding
 * both random numbers and the reader's key half, and the chip's reply is checked the same way.
 * Session keys come from the XOR of both key halves, and the send sequence counter from the low
 * halves of both random numbers. AccessStatus turns failed status words into MrtdException,
 * AccessException or CardLockException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UaidReader.Abstraction;
using UaidReader.Apdu;
using UaidReader.Exceptions;
using UaidReader.Extensions;

namespace UaidReader.Implementation
{
    /// <summary>
    /// Basic access control (ICAO 9303-11, 4.3) with the MRZ key.
    /// </summary>
    public static class BacFactory
    {
        public static async Task<IApduContext> CreateSession(IApduContext context, KeyMaterial key, Dictionary<int, byte[]> cookies)
        {
            var bac = (BacKeyMaterial)key;
            byte[] seed;
            using (IHash sha1 = Crypto.CreateSha1())
            {
                // The key seed is the first 16 of the 20 SHA-1 bytes; Kdf counter 1 gives the
                // encryption key and counter 2 the MAC key.
                seed = sha1.ComputeHash(Encoding.ASCII.GetBytes(bac.MrzInformation)).TakeArray(0, 16);
            }
            byte[] keyEnc = CryptApduContext.Kdf(seed, 1, 16, true);
            byte[] keyMac = CryptApduContext.Kdf(seed, 2, 16, true);

            AccessStatus.Check(await context.TransmitAsync(AccessStatus.SelectApplication()), "BAC. Select application");
            // GET CHALLENGE with Le 8 returns the chip's 8-byte random number.
            byte[] rndIc = AccessStatus.Check(await context.TransmitAsync(new ApduCommand(0x00, 0x84, 0x00, 0x00, null, 0x08)), "BAC. Get challenge").Data;

            byte[] rndIfd = CryptoProvider.NextBytes(8);
            byte[] kIfd = CryptoProvider.NextBytes(16);
            // The plaintext is 8 + 8 + 16 = 32 bytes, four whole DES blocks. The 8-byte MAC over
            // the ciphertext is appended, giving the 40 bytes that the expected length 0x28 also
            // asks for.
            byte[] eIfd = CryptApduContext.TripleDes(true, keyEnc, rndIfd.ConcatArray(rndIc, kIfd));
            byte[] data = eIfd.ConcatArray(CryptApduContext.RetailMac(keyMac, eIfd));
            ApduResponse response = AccessStatus.CheckAccess(await context.TransmitAsync(new ApduCommand(0x00, 0x82, 0x00, 0x00, data, 0x28)), "BAC. External authenticate");

            // Any answer other than exactly 32 bytes of ciphertext plus an 8-byte MAC counts as
            // failed chip authentication.
            byte[] eIc = response.Data?.Length == 40 ? response.Data.TakeArray(0, 32) : null;
            if (eIc == null || !CryptApduContext.RetailMac(keyMac, eIc).SequenceEqual(response.Data.TakeArray(32, 8)))
            {
                throw new AccessException("BAC. Wrong chip authentication", response.Status);
            }
            byte[] r = CryptApduContext.TripleDes(false, keyEnc, eIc);
            // The chip returns the random numbers in reverse order, its own first. Bytes 16 to 31
            // hold its key half.
            if (!r.TakeArray(0, 8).SequenceEqual(rndIc) || !r.TakeArray(8, 8).SequenceEqual(rndIfd))
            {
                throw new AccessException("BAC. Wrong chip authentication", response.Status);
            }

            byte[] sessionSeed = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                sessionSeed[i] = (byte)(kIfd[i] ^ r[16 + i]);
            }
            // The SSC is bytes 4 to 7 of the chip's random number followed by bytes 4 to 7 of the
            // reader's, 8 bytes in all.
            byte[] ssc = rndIc.TakeArray(4, 4).ConcatArray(rndIfd.TakeArray(4, 4));
            return new TripleDESSessionContext(context, CryptApduContext.Kdf(sessionSeed, 1, 16, true), CryptApduContext.Kdf(sessionSeed, 2, 16, true), ssc);
        }
    }

    /// <summary>
    /// Chip answers during access control.
    /// </summary>
    internal static class AccessStatus
    {
        static readonly byte[] MRTD_AID = { 0xA0, 0x00, 0x00, 0x02, 0x47, 0x10, 0x01 };

        internal static ApduCommand SelectApplication() => new ApduCommand(0x00, 0xA4, 0x04, 0x0C, MRTD_AID);

        internal static ApduResponse Check(ApduResponse response, string message)
        {
            // No status is treated specially here; any status that is not OK becomes an
            // MrtdException carrying it.
            if (!response.IsOk) throw new MrtdException(message, response.Status);
            return response;
        }

        /// <summary>
        /// 6983 or 63C0: blocked; 63Cx: wrong key, x tries left; any other failure: wrong key.
        /// </summary>
        internal static ApduResponse CheckAccess(ApduResponse response, string message)
        {
            if (response.IsOk) return response;
            if (response.Status == 0x6983 || response.Status == 0x63C0) throw new CardLockException(message);
            // Example: 0x63C2 masks to 0x63C0 and reports SW2 & 0x0F = 2 tries left. 0x63C0 itself
            // is caught one line earlier as blocked.
            if ((response.Status & 0xFFF0) == 0x63C0) throw new AccessException(message, response.Status, response.SW2 & 0x0F);
            throw new AccessException(message, response.Status);
        }
    }
}
