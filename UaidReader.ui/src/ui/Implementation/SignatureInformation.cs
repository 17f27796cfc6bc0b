using System;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using UaidReader.Abstraction;
using UaidReader.Extensions;
using UaidReader.ui.utils;

namespace UaidReader.ui.Implementation
{
    /// <summary>
    /// The result of one signature check and the names of the signer's certificate, as the
    /// signer-info windows show them.
    /// </summary>
    public class SignatureInformation : ISignatureInformation
    {
        private static readonly DerObjectIdentifier OrganizationIdentifier = new DerObjectIdentifier("2.5.4.97");

        public ValidState State { get; set; }
        public string Error { get; set; }
        public string Issuer { get; set; }
        public string IssuerCN { get; set; }
        public string SerialNumber { get; set; }
        public string Subject { get; set; }
        public string SubjectCN { get; set; }
        public string SubjectOrg { get; set; }
        public string SubjectOrgUnit { get; set; }
        public string SubjectTitle { get; set; }
        public string SubjectLocality { get; set; }
        public string SubjectFullName { get; set; }
        public string SubjectEDRPOUCode { get; set; }
        public DateTime SignTime { get; set; }

        public SignatureInformation(ValidState state, string error)
        {
            this.State = state;
            this.Error = error;
        }

        /// <summary>
        /// Copies the signer's names from the certificate; a null certificate leaves them empty.
        /// </summary>
        public SignatureInformation(ValidState state, string error, X509Certificate crt, DateTime signTime) : this(state, error)
        {
            this.SignTime = signTime;
            if (crt == null)
                return;

            this.Issuer = crt.IssuerDN.ToString();
            this.IssuerCN = crt.IssuerDN.GetValueList(X509Name.CN).FirstOfType<string>();
            this.SerialNumber = crt.SerialNumber.ToByteArrayUnsigned().ToHex();
            this.Subject = crt.SubjectDN.ToString();
            this.SubjectCN = Value(crt, X509Name.CN);
            this.SubjectOrg = Value(crt, X509Name.O);
            this.SubjectOrgUnit = Value(crt, X509Name.OU);
            this.SubjectTitle = Value(crt, X509Name.T);
            this.SubjectLocality = Value(crt, X509Name.L);

            // Surname and given names when the certificate carries them, else the common name.
            var names = new[] { Value(crt, X509Name.Surname), Value(crt, X509Name.GivenName) }.Where(x => !string.IsNullOrEmpty(x));
            this.SubjectFullName = names.Any() ? string.Join(" ", names) : this.SubjectCN;
            this.SubjectEDRPOUCode = Value(crt, OrganizationIdentifier) ?? Value(crt, X509Name.SerialNumber);
        }

        /// <summary>
        /// The same check result for another object (a data group checked against the signed hash
        /// list) with another state.
        /// </summary>
        public SignatureInformation With(ValidState state, string error)
        {
            var copy = (SignatureInformation)this.MemberwiseClone();
            copy.State = state;
            copy.Error = error;
            return copy;
        }

        private static string Value(X509Certificate crt, DerObjectIdentifier oid)
        {
            return crt.SubjectDN.GetValueList(oid).FirstOfType<string>();
        }
    }
}
