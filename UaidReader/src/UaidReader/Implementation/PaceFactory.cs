/*
 * Runs PACE with generic mapping and returns a secure-messaging context for the rest of the
 * session. It reads EF.CardAccess to pick a supported PACEInfo and derives the password key from
 * the password: hashed with SHA-1 for PaceMrz, raw ASCII otherwise. It then selects the protocol
 * with MSE:Set AT and runs four GENERAL AUTHENTICATE steps: encrypted nonce, mapping, key
 * agreement and mutual authentication. The cipher chosen by the OID decides between 3DES and AES,
 * the key length, and whether tokens use the retail MAC or CMAC. The chip's public key X
 * coordinate is stored in cookies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UaidReader.Abstraction;
using UaidReader.Apdu;
using UaidReader.Common;
using UaidReader.Exceptions;
using UaidReader.Extensions;

namespace UaidReader.Implementation
{
    /// <summary>
    /// PACE with generic mapping over ECDH (ICAO 9303-11, 4.4; BSI TR-03110).
    /// </summary>
    public static class PaceFactory
    {
        /// <summary>
        /// id-PACE-ECDH-GM: 0.4.0.127.0.7.2.2.4.2, the last arc selects the cipher.
        /// </summary>
        static readonly byte[] PACE_ECDH_GM = { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x04, 0x02 };

        /// <summary>
        /// Standardized domain parameter 13: brainpoolP256r1, the curve of CreateECDH_PACE.
        /// </summary>
        const int PARAMETER_ID = 13;

        /// <summary>
        /// Short file identifier of EF.CardAccess, read before any session exists.
        /// </summary>
        const int SFI_CARD_ACCESS = 0x1C;

        public static async Task<IApduContext> CreateSession(IApduContext context, KeyMaterial key, Dictionary<int, byte[]> cookies)
        {
            var pace = (PaceKeyMaterial)key;

            byte[] oid;
            PaceId paceId;
            using (EFResponse cardAccess = await ContextUtils.ReadEFAsync(context, SFI_CARD_ACCESS))
            {
                if (!cardAccess.IsOk) throw new MrtdException("PACE. Read EF.CardAccess", cardAccess.Status);
                oid = FindPaceInfo(cardAccess.Data, out paceId) ?? throw new MrtdException("PACE. No supported PACEInfo");
            }
            bool des = paceId == PaceId.id_pas_3DS_CBC_CBC;
            // Only AES-256 uses 32-byte keys; AES-128 and 3DES use 16.
            int keyLength = paceId == PaceId.id_pace_AES_CMAC_256 ? 32 : 16;

            byte[] password = Encoding.ASCII.GetBytes(pace.Password);
            if (pace.Access == AccessType.PaceMrz)
            {
                using (IHash sha1 = Crypto.CreateSha1())
                {
                    password = sha1.ComputeHash(password);
                }
            }
            // Kdf counter 3 derives the password key, while counters 1 and 2 derive encryption and
            // MAC keys.
            byte[] keyPi = CryptApduContext.Kdf(password, 3, keyLength, des);

            // MSE:Set AT data holds tag 80 with the chosen OID and tag 83 with the password
            // reference from the access type.
            byte[] mse = Asn1.Utils.AddTag(0x80, oid).ConcatArray(Asn1.Utils.AddTag(0x83, new[] { pace.Access.ToByte() }));
            AccessStatus.CheckAccess(await context.TransmitAsync(new ApduCommand(0x00, 0x22, 0xC1, 0xA4, mse)), "PACE. MSE:Set AT");

            // CLA 0x10 marks the first three GENERAL AUTHENTICATE commands as chained, and only
            // the last uses 0x00. This first step sends an empty 7C, and the chip answers with the
            // nonce encrypted under keyPi.
            byte[] encryptedNonce = await GeneralAuthenticateAsync(context, 0x10, new byte[0], "PACE. Encrypted nonce");
            byte[] nonce = des ? CryptApduContext.TripleDes(false, keyPi, encryptedNonce) : CryptApduContext.Aes(false, keyPi, null, encryptedNonce);

            byte[] pkPcd, pkPicc, sharedSecret;
            using (IDHGenerator ecdh = Crypto.CreateECDH_PACE())
            {
                // The first key pair goes out as mapping data under tag 81, and the chip answers
                // with its own mapping public key.
                byte[] pkMapPicc = await GeneralAuthenticateAsync(context, 0x10, Asn1.Utils.AddTag(0x81, ecdh.GenerateKey()), "PACE. Mapping");
                // This one call maps the generator with the nonce and makes the ephemeral key
                // pair, so it must come after the first GenerateKey and before Compute.
                pkPcd = ecdh.GenerateKey(pkMapPicc, nonce);
                pkPicc = await GeneralAuthenticateAsync(context, 0x10, Asn1.Utils.AddTag(0x83, pkPcd), "PACE. Key agreement");
                sharedSecret = ecdh.Compute(pkPicc);
            }
            // Example: a 65-byte point 04||X||Y gives (65 - 1) / 2 = 32, so bytes 1 to 32 are
            // kept, which is the X coordinate.
            cookies[MrtdContext.COOKIES_INDEX_PACE_PK_PICC] = pkPicc.TakeArray(1, (pkPicc.Length - 1) / 2);

            // Only the MAC key for the tokens is derived here; the session contexts receive the
            // shared secret itself.
            byte[] keyMac = CryptApduContext.Kdf(sharedSecret, 2, keyLength, des);
            byte[] tokenPicc = await GeneralAuthenticateAsync(context, 0x00, Asn1.Utils.AddTag(0x85, Token(keyMac, oid, pkPicc, des)), "PACE. Mutual authentication");
            // Each side MACs the other side's public key. The reader sends its token over pkPicc
            // and expects the chip's token over pkPcd; any mismatch ends the session attempt.
            if (!tokenPicc.SequenceEqual(Token(keyMac, oid, pkPcd, des)))
            {
                throw new MrtdException("PACE. Wrong chip token");
            }

            CryptApduContext session = des ? new TripleDESSessionContext(context, sharedSecret) : new AESSessionContext(context, keyLength, sharedSecret);
            // The application is selected as the first command under secure messaging; a failure
            // raises MrtdException with the status.
            AccessStatus.Check(await session.TransmitAsync(AccessStatus.SelectApplication()), "PACE. Select application");
            return session;
        }

        /// <summary>
        /// GENERAL AUTHENTICATE with the dynamic authentication data 7C; returns the value of the
        /// one data object the chip answers with.
        /// </summary>
        static async Task<byte[]> GeneralAuthenticateAsync(IApduContext context, byte cla, byte[] data, string message)
        {
            // Le 0x00 asks for the chip's full answer.
            ApduResponse response = await context.TransmitAsync(new ApduCommand(cla, 0x86, 0x00, 0x00, Asn1.Utils.AddTag(0x7C, data), 0x00));
            AccessStatus.CheckAccess(response, message);
            // The outer SkipTag strips the 7C wrapper and the inner one strips the single response
            // object, leaving its value. Missing data at either level throws MrtdException with
            // the status.
            return Asn1.Utils.SkipTag(Asn1.Utils.SkipTag(response.Data ?? new byte[0]) ?? new byte[0]) ?? throw new MrtdException(message, response.Status);
        }

        /// <summary>
        /// Authentication token: MAC over the public key data object 7F49 { 06 OID, 86 point }.
        /// </summary>
        static byte[] Token(byte[] keyMac, byte[] oid, byte[] publicKey, bool des)
        {
            // Tokens MAC the public key data object rather than the bare point, so the OID is
            // bound into the check.
            byte[] data = Asn1.Utils.AddTag(new byte[] { 0x7F, 0x49 }, Asn1.Utils.AddTag(0x06, oid).ConcatArray(Asn1.Utils.AddTag(0x86, publicKey)));
            return des ? CryptApduContext.RetailMac(keyMac, data) : CryptApduContext.CMac(keyMac, data);
        }

        /// <summary>
        /// The first PACEInfo of EF.CardAccess (SET OF SecurityInfo) with ECDH generic mapping on
        /// brainpoolP256r1 and a supported cipher; returns its OID.
        /// </summary>
        static byte[] FindPaceInfo(byte[] buffer, out PaceId paceId)
        {
            // This default matters only to callers when the method returns an OID; a null result
            // makes it meaningless.
            paceId = PaceId.id_pas_3DS_CBC_CBC;
            int offset = 0, length = 0, tag = 0, @class = 0;
            // The first GetObject enters the outer SET, leaving offset at its content and end at
            // its last byte.
            if (!Asn1.Utils.GetObject(buffer, ref offset, ref length, ref tag, ref @class)) return null;
            int end = offset + length;
            while (offset < end && Asn1.Utils.GetObject(buffer, ref offset, ref length, ref tag, ref @class))
            {
                int next = offset + length;
                var values = new List<byte[]>();
                // Collects the values of one SecurityInfo in order: protocol OID, version and,
                // when present, parameter ID.
                while (offset < next && Asn1.Utils.GetObject(buffer, ref offset, ref length, ref tag, ref @class))
                {
                    values.Add(buffer.TakeArray(offset, length));
                    offset += length;
                }
                // Jumps to the next SecurityInfo wherever the inner loop stopped.
                offset = next;

                byte[] oid = values.FirstOrDefault() ?? new byte[0];
                // Entries with fewer than three values, another OID prefix or another parameter ID
                // are skipped; the version in values[1] is not checked.
                if (values.Count < 3 || oid.Length != PACE_ECDH_GM.Length + 1 || !oid.TakeArray(0, PACE_ECDH_GM.Length).SequenceEqual(PACE_ECDH_GM)
                    || values[2].Length != 1 || values[2][0] != PARAMETER_ID)
                {
                    continue;
                }
                // The last OID byte picks the cipher: 1 is 3DES, 2 is AES-128 and 4 is AES-256.
                // Other values, such as 3, fall through and the search continues.
                switch (oid[PACE_ECDH_GM.Length])
                {
                    case 0x01: paceId = PaceId.id_pas_3DS_CBC_CBC; return oid;
                    case 0x02: paceId = PaceId.id_pace_AES_CMAC_128; return oid;
                    case 0x04: paceId = PaceId.id_pace_AES_CMAC_256; return oid;
                }
            }
            return null;
        }
    }
}
