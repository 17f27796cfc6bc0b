using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BSI.Abstraction;
using UaidReader.Abstraction;
using UaidReader.Apdu;
using UaidReader.Extensions;

namespace UaidReader.Implementation
{
    /// <summary>
    /// Terminal authentication (BSI TR-03110 v2) in the session after chip authentication.
    /// </summary>
    public static class TerminalAuthentication
    {
        /// <summary>
        /// Sends the document verifier and terminal certificates of the chain, then signs the chip
        /// challenge with the terminal key. True when the chip accepts the signature.
        /// </summary>
        public static async Task<bool> InitializeAsync(IApduContext context, IStorage storage, Dictionary<int, byte[]> cookies)
        {
            ICertificate terminal = null;
            // The chip holds its CVCA; the DV certificate goes first, the terminal one last.
            foreach (ICertificate certificate in storage.Where(x => x.Type != CrtType.CV).OrderBy(x => x.Type == CrtType.IS ? 1 : 0))
            {
                byte[] car = Asn1.Utils.AddTag(0x83, Encoding.ASCII.GetBytes(certificate.IssuerId));
                if (!(await context.TransmitAsync(new ApduCommand(0x00, 0x22, 0x81, 0xB6, car))).IsOk)
                {
                    LogHelper.Log("[TerminalAuthentication]MSE:Set DST {0} refused", certificate.IssuerId);
                    return false;
                }

                // Body 7F4E and signature 5F37 without the outer 7F21.
                byte[] encoded = certificate.GetEncoded();
                byte[] body = encoded[0] == 0x7F && encoded[1] == 0x21 ? Asn1.Utils.SkipTag(encoded) : encoded;
                if (!(await context.TransmitAsync(new ApduCommand(0x00, 0x2A, 0x00, 0xBE, body))).IsOk)
                {
                    LogHelper.Log("[TerminalAuthentication]PSO:Verify Certificate {0} refused", certificate.SubjectId);
                    return false;
                }
                terminal = certificate;
            }
            if (terminal == null)
            {
                return false;
            }

            byte[] chr = Asn1.Utils.AddTag(0x83, Encoding.ASCII.GetBytes(terminal.SubjectId));
            if (!(await context.TransmitAsync(new ApduCommand(0x00, 0x22, 0x81, 0xA4, chr))).IsOk)
            {
                return false;
            }

            ApduResponse challenge = await context.TransmitAsync(new ApduCommand(0x00, 0x84, 0x00, 0x00, null, 0x08));
            if (!challenge.IsOk || challenge.RespLength == 0)
            {
                return false;
            }

            byte[] idPicc = cookies.ContainsKey(MrtdContext.COOKIES_INDEX_PACE_PK_PICC) ? cookies[MrtdContext.COOKIES_INDEX_PACE_PK_PICC] : cookies[MrtdContext.COOKIES_INDEX_DOCNUMBER];
            cookies.TryGetValue(MrtdContext.COOKIES_INDEX_CA_PK_PCD, out byte[] pkPcd);
            byte[] signature = storage.Sign(terminal, idPicc.ConcatArray(challenge.Data, pkPcd));

            return (await context.TransmitAsync(new ApduCommand(0x00, 0x82, 0x00, 0x00, signature))).IsOk;
        }
    }
}
