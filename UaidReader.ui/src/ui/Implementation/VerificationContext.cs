/*
 * LoadSodAsync has to run before ordinary data groups are checked. It parses the signed hash list
 * into Match and caches the signer's verdict in Sod. MatchDataGroupAsync and VerifyDataGroupAsync
 * then read both fields, and before that they answer false or an Error result. DG32 to DG34
 * records skip this state: VerifyRecord finds their signing certificate in the storage by key
 * identifier. The load methods and VerifyRecord catch exceptions and return an Error result
 * carrying the exception's message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using UaidReader.Abstraction;
using UaidReader.ElementaryFiles;
using UaidReader.ui.Abstraction;

namespace UaidReader.ui.Implementation
{
    /// <summary>
    /// Checks the document's signatures against the certificates of the storage: the security
    /// object (EF.SOD) and the data-group hashes it signs, the DSTU signature of DG13 and the
    /// signatures of the DG32-DG34 records.
    /// </summary>
    public class VerificationContext : IVerificationContext
    {
        private readonly ICertificateStorage Storage;

        /// <summary>
        /// Null before the first load, or when that load could not parse the signed content.
        /// </summary>
        private IMatchContext Match;

        /// <summary>
        /// Replaced by every LoadSodAsync, whether it succeeded or failed; it is never cleared.
        /// </summary>
        private SignatureInformation Sod;

        public VerificationContext(ICertificateStorage storage)
        {
            this.Storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        /// <summary>
        /// Verifies the security object's signer and keeps its hash list for the data groups read
        /// after it.
        /// </summary>
        public Task<ISignatureInformation> LoadSodAsync(byte[] SigBuffer)
        {
            return Task.Run(() =>
            {
                // Cleared first, so a failed parse cannot leave the previous document's hash list
                // in place.
                this.Match = null;
                try
                {
                    var cms = new CmsSignedData(SigBuffer);
                    // The hash list is parsed before the signer is checked. Data groups can still
                    // be matched when the signer fails, and Sod then carries that error.
                    this.Match = MatchContext.Parse(new MemoryStream((byte[])cms.SignedContent.GetContent()));
                    this.Sod = VerifyCms(cms);
                }
                catch (Exception exc)
                {
                    this.Sod = new SignatureInformation(ValidState.Error, exc.Message);
                }
                return (ISignatureInformation)this.Sod;
            });
        }

        /// <summary>
        /// Verifies a standalone CMS signature and leaves Sod and Match untouched.
        /// </summary>
        public Task<ISignatureInformation> LoadDstuAsync(byte[] SigBuffer)
        {
            return Task.Run(() =>
            {
                try
                {
                    return (ISignatureInformation)VerifyCms(new CmsSignedData(SigBuffer));
                }
                catch (Exception exc)
                {
                    return new SignatureInformation(ValidState.Error, exc.Message);
                }
            });
        }

        public Task<bool> MatchDataGroupAsync(int sfi, byte[] dataGroupBuffer)
        {
            // Without a loaded hash list this answers false instead of throwing.
            return this.Match?.MatchAsync(sfi, dataGroupBuffer) ?? Task.FromResult(false);
        }

        /// <summary>
        /// DG32-DG34 records carry their own signature; every other data group is checked against
        /// the hash in the security object and then bears the security object's result.
        /// </summary>
        public async Task<ISignatureInformation> VerifyDataGroupAsync(int sfi, byte[] dataGroupBuffer)
        {
            // These records are tested before the Sod check, so they verify even when no security
            // object was loaded.
            if (sfi == SFI.DataGroup32 || sfi == SFI.DataGroup33 || sfi == SFI.DataGroup34)
            {
                return await Task.Run(() => VerifyRecord(dataGroupBuffer));
            }

            // Sod is null only before the first load; Match is also null when that load could not
            // parse the content.
            if (this.Sod == null || this.Match == null)
            {
                return new SignatureInformation(ValidState.Error, "EF.SOD не завантажено");
            }

            if (!await this.Match.MatchAsync(sfi, dataGroupBuffer))
            {
                // With copies the signer's details but marks this group as failed, leaving the
                // cached Sod unchanged.
                return this.Sod.With(ValidState.Error, "Хеш даних не співпадає з EF.SOD");
            }

            // A matching hash inherits the security object's verdict, including an Error state
            // when its signer did not verify.
            return this.Sod;
        }

        private SignatureInformation VerifyCms(CmsSignedData cms)
        {
            var certificates = cms.GetCertificates("Collection");
            // Only the first signer is examined.
            SignerInformation signer = cms.GetSignerInfos().GetSigners().OfType<SignerInformation>().FirstOrDefault();
            if (signer == null)
            {
                return new SignatureInformation(ValidState.Error, "Підпис відсутній");
            }

            var signTime = DateTime.MinValue;
            // SigningTime is optional; without it SignTime stays DateTime.MinValue.
            var attr = signer.SignedAttributes?[CmsAttributes.SigningTime];
            if (attr != null)
            {
                signTime = Org.BouncyCastle.Asn1.Cms.Time.GetInstance(attr.AttrValues[0]).Date;
            }

            // The signer's certificate travels inside the CMS; the storage may hold it as well.
            var crt = certificates.GetMatches(signer.SignerID).OfType<X509Certificate>().FirstOrDefault()
                ?? this.Storage.GetMatches(signer.SignerID)?.FirstOrDefault();
            if (crt == null)
            {
                return new SignatureInformation(ValidState.Error, "Сертифікат підписувача не знайдено", null, signTime);
            }

            if (!signer.Verify(crt))
            {
                return new SignatureInformation(ValidState.Error, "Підпис невірний", crt, signTime);
            }

            // Trust is tested only after the signature verifies, so the messages tell a broken
            // signature from an unknown issuer.
            if (!IsTrusted(crt))
            {
                return new SignatureInformation(ValidState.Error, "Сертифікат підписувача не довірений", crt, signTime);
            }

            return new SignatureInformation(ValidState.Verified, null, crt, signTime);
        }

        /// <summary>
        /// A certificate is trusted when the storage holds it or one of its issuers that verifies
        /// it.
        /// </summary>
        private bool IsTrusted(X509Certificate crt)
        {
            // A null certificate list counts as empty, so nothing is trusted.
            foreach (var ca in this.Storage.Certificates ?? Enumerable.Empty<X509Certificate>())
            {
                if (ca.Equals(crt))
                    return true;

                if (!ca.SubjectDN.Equivalent(crt.IssuerDN))
                    continue;

                try
                {
                    // Verify throws on a mismatch, and the loop moves to the next candidate; only
                    // the direct issuer is checked, with no longer chain.
                    crt.Verify(ca.GetPublicKey());
                    return true;
                }
                catch (Exception) { }
            }

            return false;
        }

        /// <summary>
        /// Record 7F2x { Notation, AlgorithmIdentifier, BIT STRING }: the signature covers the
        /// Notation bytes as stored; the signing certificate is the one of the storage whose serial
        /// number ends with the Notation's AuthorityKeyId.
        /// </summary>
        private SignatureInformation VerifyRecord(byte[] record)
        {
            try
            {
                var contents = ((DerApplicationSpecific)Asn1Object.FromByteArray(record)).GetContents();
                byte[] notationBytes;
                AlgorithmIdentifier alg;
                byte[] signature;
                Asn1Sequence notation;
                using (var ms = new MemoryStream(contents))
                using (var ain = new Asn1InputStream(ms))
                {
                    notation = (Asn1Sequence)ain.ReadObject();
                    // After the notation is read, the stream position equals its encoded length. A
                    // two-byte header with 40 content bytes leaves Position at 42, so these are
                    // the exact stored bytes the signature covers.
                    notationBytes = contents.Take((int)ms.Position).ToArray();
                    alg = AlgorithmIdentifier.GetInstance(ain.ReadObject());
                    signature = DerBitString.GetInstance(ain.ReadObject()).GetOctets();
                }

                // Takes the first implicitly tagged [0] OCTET STRING inside any SEQUENCE directly
                // within the notation.
                var keyId = notation.OfType<Asn1Sequence>()
                    .SelectMany(seq => seq.OfType<Asn1TaggedObject>())
                    .Where(tag => tag.TagNo == 0)
                    .Select(tag => Asn1OctetString.GetInstance(tag, false).GetOctets())
                    .FirstOrDefault();
                if (keyId == null)
                {
                    return new SignatureInformation(ValidState.Error, "Ідентифікатор ключа відсутній");
                }

                X509Certificate found = null;
                foreach (var crt in this.Storage.GetMatches(keyId) ?? Enumerable.Empty<X509Certificate>())
                {
                    found = crt;
                    // An algorithm OID that SignerUtilities does not know throws here and ends as
                    // an Error carrying that message.
                    var verifier = SignerUtilities.GetSigner(alg.Algorithm);
                    verifier.Init(false, crt.GetPublicKey());
                    verifier.BlockUpdate(notationBytes, 0, notationBytes.Length);
                    if (verifier.VerifySignature(signature))
                    {
                        return new SignatureInformation(ValidState.Verified, null, crt, DateTime.MinValue);
                    }
                }

                // No candidate means an unknown signer; if every candidate failed, the result
                // shows the last one's names.
                return found == null
                    ? new SignatureInformation(ValidState.Error, "Сертифікат підписувача не знайдено")
                    : new SignatureInformation(ValidState.Error, "Підпис невірний", found, DateTime.MinValue);
            }
            catch (Exception exc)
            {
                return new SignatureInformation(ValidState.Error, exc.Message);
            }
        }
    }
}
