using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using UaidReader.Core.Extentions;
using UaidReader.Extensions;

[assembly: InternalsVisibleTo("UaidReader.Tests")]

namespace UaidReader.license
{
    /// <summary>
    /// The licence of this installation. The registration key and the licence are kept in DirUtils'
    /// data folder. A licence is a CMS SignedData whose content is &lt;LicenseInfo DataEnd="yyyy-MM-dd"/&gt;:
    /// as a .data file its DER bytes (as text: their hex), as an XML file &lt;License&gt;base64 of
    /// them&lt;/License&gt;. It is valid when its end date is not past and its signer certificate is
    /// certified by ca_license, directly or through a loaded certificate that ca_license certifies.
    /// </summary>
    public class LicenseManager
    {
        private const string LicenseFile = "license.data";

        private const string RegKeyFile = "regkey.data";

        /// <summary>
        /// The certificate LicenseApp's offline page copies into the data folder.
        /// </summary>
        private const string LoadedCertificateFile = "ca_license.crt";

        public static LicenseManager Instance { get; } = new LicenseManager();

        /// <summary>
        /// ca_license (DER): the "ca_license" entry of the Properties.Resources of the program this
        /// runs in (its entry assembly), neutral resources only: no satellite file stands in for it.
        /// </summary>
        public static byte[] CaLicense { get; internal set; } = FromEntryAssembly();

        /// <summary>
        /// The licence server's address: appSettings key "LicenseServer", this machine by default.
        /// </summary>
        public static string ServerAddress => ConfigurationManager.AppSettings["LicenseServer"] ?? "http://127.0.0.1:8085/";

        public static bool Verified => Instance.Check(Instance.GetLicenseKey(), null, out _);

        /// <summary>
        /// The end date of the saved licence; DateTime.MinValue when it is not valid.
        /// </summary>
        public static DateTime DataEnd => Instance.Check(Instance.GetLicenseKey(), null, out DateTime dataEnd) ? dataEnd : DateTime.MinValue;

        /// <summary>
        /// Asks the licence server about the saved licence. Only a refusal gives false: without an
        /// answer (no network, offline installations) the local check stands.
        /// </summary>
        public static async Task<bool> CheckOnllineLicense()
        {
            XElement answer;
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.PostAsync(new Uri(new Uri(ServerAddress), "check"), new ByteArrayContent(File.ReadAllBytes(DirUtils.PathToFile(LicenseFile)))))
                {
                    answer = XElement.Parse(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("[LicenseManager]No answer from the licence server: " + e.Message);
                return true;
            }
            return (string)answer.Attribute("Code") == "0";
        }

        /// <summary>
        /// The saved licence as CheckLicenseKey takes it; empty when there is none.
        /// </summary>
        public string GetLicenseKey()
        {
            string path = DirUtils.PathToFile(LicenseFile);
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            byte[] data = File.ReadAllBytes(path);
            // A .data licence starts with the DER SEQUENCE tag; anything else is the XML text.
            return data.Length > 0 && data[0] == 0x30 ? data.ToHex() : Encoding.UTF8.GetString(data);
        }

        public void SaveLicenseKey(byte[] licence)
        {
            File.WriteAllBytes(DirUtils.PathToFile(LicenseFile), licence);
        }

        public string GetRegKey()
        {
            string path = DirUtils.PathToFile(RegKeyFile);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public void SetRegKey(string key)
        {
            File.WriteAllText(DirUtils.PathToFile(RegKeyFile), key);
        }

        /// <summary>
        /// certificate: a certificate to go with ca_license; null takes the one loaded on
        /// LicenseApp's offline page, if any. Either counts only where ca_license certifies it.
        /// </summary>
        public bool CheckLicenseKey(string licence, X509Certificate certificate)
        {
            return Check(licence, certificate, out _);
        }

        private bool Check(string licence, X509Certificate certificate, out DateTime dataEnd)
        {
            dataEnd = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(licence))
            {
                LogHelper.Log("[LicenseManager]No licence.");
                return false;
            }
            CmsSignedData cms;
            try
            {
                string text = licence.Trim().TrimStart('\uFEFF');
                cms = new CmsSignedData(text.StartsWith("<") ? Convert.FromBase64String(XElement.Parse(text).Value) : text.ToByteArray());
                dataEnd = (DateTime)XElement.Parse(Encoding.UTF8.GetString((byte[])cms.SignedContent.GetContent())).Attribute("DataEnd");
            }
            catch (Exception e)
            {
                LogHelper.Log("[LicenseManager]Malformed licence: " + e.Message);
                return false;
            }
            if (dataEnd < DateTime.Now)
            {
                LogHelper.Log("[LicenseManager]Licence expired.");
                return false;
            }
            if (!IsCertified(cms, certificate))
            {
                LogHelper.Log("[LicenseManager]Licence not certified by ca_license.");
                return false;
            }
            return true;
        }

        private static bool IsCertified(CmsSignedData cms, X509Certificate certificate)
        {
            if (CaLicense == null)
            {
                return false;
            }
            X509CertificateParser parser = new X509CertificateParser();
            X509Certificate root = parser.ReadCertificate(CaLicense);
            string loaded = DirUtils.PathToFile(LoadedCertificateFile);
            if (certificate == null && File.Exists(loaded))
            {
                try
                {
                    certificate = parser.ReadCertificate(File.ReadAllBytes(loaded));
                }
                catch (Exception)
                {
                }
            }
            X509Certificate[] issuers = certificate != null && IsIssuedBy(certificate, root) ? new[] { root, certificate } : new[] { root };
            SignerInformation[] signers = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().ToArray();
            return signers.Length > 0 && signers.All(signer => cms.GetCertificates("Collection").GetMatches(signer.SignerID).Cast<X509Certificate>()
                .Any(signerCertificate => issuers.Any(issuer => IsIssuedBy(signerCertificate, issuer)) && Verifies(signer, signerCertificate)));
        }

        private static bool IsIssuedBy(X509Certificate certificate, X509Certificate issuer)
        {
            try
            {
                certificate.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool Verifies(SignerInformation signer, X509Certificate certificate)
        {
            try
            {
                return signer.Verify(certificate);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static byte[] FromEntryAssembly()
        {
            try
            {
                Assembly program = Assembly.GetEntryAssembly();
                string name = program?.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".Properties.Resources.resources"));
                return name == null ? null : new ResourceManager(name.Substring(0, name.Length - ".resources".Length), program).GetObject("ca_license", System.Globalization.CultureInfo.InvariantCulture) as byte[];
            }
            catch (Exception e)
            {
                LogHelper.Log("[LicenseManager]No ca_license: " + e.Message);
                return null;
            }
        }
    }
}
