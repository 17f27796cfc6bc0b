/*
 * Wraps a BouncyCastle X509Certificate for data binding and exposes its names, serial number and
 * encoded bytes as read-only properties, computed on each read. The constructor logs a null
 * certificate and rejects it.
 */
using System;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using UaidReader.Extensions;
using UaidReader.ui.utils;

namespace UaidReader.ui.ViewModels
{
    public class CertificateModel
    {
        public X509Certificate Certificate { get; protected set; }

        public CertificateModel(X509Certificate crt)
        {
            if (crt == null)
            {
                LogHelper.Log("ArgumentNullException " + Environment.StackTrace + "crt");
                throw new ArgumentNullException("crt");
            }

            this.Certificate = crt;
        }

        #region Getters (binding)
        public string SubjectCN
        {
            // Takes the first string among the CN values of the distinguished name, or null when
            // there is none.
            get { return this.Certificate?.SubjectDN.GetValueList(X509Name.CN).FirstOfType<string>(); }
        }

        public string IssuerCN
        {
            get { return this.Certificate?.IssuerDN.GetValueList(X509Name.CN).FirstOfType<string>(); }
        }

        public string SerialNumber
        {
            // The serial is converted to unsigned bytes before ToHex, so no sign byte is added in
            // front.
            get { return this.Certificate?.SerialNumber.ToByteArrayUnsigned().ToHex(); }
        }

        public string SubjectDN
        {
            get { return this.Certificate?.SubjectDN.ToString(); }
        }

        public string IssuerDN
        {
            get { return this.Certificate?.IssuerDN.ToString(); }
        }

        public byte[] RawData
        {
            // Calls GetEncoded on every read of this property.
            get { return this.Certificate?.GetEncoded(); }
        }
        #endregion
    }
}
