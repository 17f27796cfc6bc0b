using System.IO;
using System.Xml.Serialization;
using LicenseApp.Properties;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace LicenseApp.Models.Xml
{
    /// <summary>
    /// The activation request: the current licence (empty before the first activation) and the
    /// registration key.
    /// </summary>
    [XmlRoot("Request")]
    public class Request
    {
        public string LicenseKey { get; set; }

        public string RegisterKey { get; set; }

        /// <summary>
        /// The request as XML in a CMS EnvelopedData (AES-256) whose only recipient is ca_license:
        /// only the holder of its private key can read it.
        /// </summary>
        public byte[] Encrypt()
        {
            byte[] xml;
            using (MemoryStream stream = new MemoryStream())
            {
                new XmlSerializer(typeof(Request)).Serialize(stream, this);
                xml = stream.ToArray();
            }
            CmsEnvelopedDataGenerator generator = new CmsEnvelopedDataGenerator();
            generator.AddKeyTransRecipient(new X509CertificateParser().ReadCertificate(Resources.ca_license));
            return generator.Generate(new CmsProcessableByteArray(xml), CmsEnvelopedGenerator.Aes256Cbc).GetEncoded();
        }
    }
}
