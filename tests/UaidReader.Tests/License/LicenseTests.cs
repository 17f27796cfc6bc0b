/*
 * Tests for licensing: online activation against a local license server, encryption of the
 * activation request, storage of the registration key, and the reasons a licence is refused. The
 * tests share state: the exe configuration, the LicenseManager.Instance singleton,
 * LicenseManager.CaLicense and LogHelper.Logger. Each test saves or restores in a finally block
 * what it changes. Refusals are checked through the last "[LicenseManager]" log line, which a
 * Capture logger collects. SignedByTest, NewKey and Certify build a throwaway EC certificate chain
 * and a CMS-signed licence, so no real licence key is needed.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LicenseApp.Common;
using LicenseApp.Exceptions;
using LicenseApp.Implementations;
using LicenseApp.Models.Xml;
using LicenseApp.Properties;
using LicenseApp.ViewModels;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using UaidReader.Abstraction;
using UaidReader.Extensions;
using UaidReader.license;
using Xunit;

namespace UaidReader.Tests.License
{
    public class LicenseTests
    {
        /// <summary>
        /// Logger that keeps every message in a concurrent queue, so lines logged from any thread
        /// survive until the test inspects them after the call.
        /// </summary>
        private class Capture : LoggerBase
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public override void Log(string message) => Lines.Enqueue(message);
        }

        [Fact]
        public async Task OnlineActivationEndsInTheServersRefusal()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
            // the HTTP license server can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = LicenseServer.Program.Start($"http://127.0.0.1:{port}/");
            // Points the LicenseServer app setting at the local server. RefreshSection makes the
            // next ConfigurationManager read return the saved value instead of the cached one.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("LicenseServer");
            config.AppSettings.Settings.Add("LicenseServer", $"http://127.0.0.1:{port}/");
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            try
            {
                // An empty licence key with a registration key makes a request the local server
                // refuses, and the exception text must equal the ServerNotResponse_101 resource.
                OnlineActivationException e = await Assert.ThrowsAsync<OnlineActivationException>(
                    () => new OnlineActivation().ActivateAsync(new Request { LicenseKey = string.Empty, RegisterKey = "AB12-CD34-EF56-GH78" }));
                Assert.Equal(Resources.ServerNotResponse_101, e.Message);
            }
            finally
            {
                // Stops the server and removes the setting even when the assertion fails, so later
                // tests see the configuration as it was.
                server.Stop();
                config.AppSettings.Settings.Remove("LicenseServer");
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        [Fact]
        public void RequestFileIsForCaLicenseOnly()
        {
            X509Certificate ca = new X509CertificateParser().ReadCertificate(Resources.ca_license);
            byte[] data = new Request { LicenseKey = string.Empty, RegisterKey = "AB12-CD34-EF56-GH78" }.Encrypt();

            // Assert.Single requires exactly one recipient. The request can then be opened only by
            // the holder of the key for ca_license, identified by issuer name and serial number.
            RecipientInformation recipient = Assert.Single(new CmsEnvelopedData(data).GetRecipientInfos().GetRecipients().Cast<RecipientInformation>());
            Assert.True(ca.IssuerDN.Equivalent(recipient.RecipientID.Issuer));
            Assert.Equal(ca.SerialNumber, recipient.RecipientID.SerialNumber);
            // Reading the envelope as ASCII must not reveal the registration key, which shows the
            // key is not stored in clear.
            Assert.DoesNotContain("AB12-CD34", Encoding.ASCII.GetString(data));
        }

        [Fact]
        public void RegistrationKeyIsJoinedAndSplitThroughLicenseManager()
        {
            // Saved because LicenseManager.Instance is process-wide, and the test overwrites the
            // stored key.
            string saved = LicenseManager.Instance.GetRegKey();
            // No window here: the next step is not shown.
            NavigationManager navigation = new NavigationManager(action => Task.CompletedTask, page => { });
            try
            {
                // NextCommand joins the four parts with hyphens, as the next assertion shows.
                RegKeyViewModel entered = new RegKeyViewModel(navigation) { RegisterKey1 = "AB12", RegisterKey2 = "CD34", RegisterKey3 = "EF56", RegisterKey4 = "GH78" };
                entered.NextCommand.Execute(null);
                Assert.Equal("AB12-CD34-EF56-GH78", LicenseManager.Instance.GetRegKey());

                // A freshly built view model splits the stored key back into its four boxes.
                RegKeyViewModel shown = new RegKeyViewModel(navigation);
                Assert.Equal(new[] { "AB12", "CD34", "EF56", "GH78" }, new[] { shown.RegisterKey1, shown.RegisterKey2, shown.RegisterKey3, shown.RegisterKey4 });
            }
            finally
            {
                LicenseManager.Instance.SetRegKey(saved);
            }
        }

        /// <summary>
        /// Each refused licence fails for its own reason. The signed ones are signed here by a key of
        /// the test, certified by a test CA that even bears ca_license's name; none is certified by
        /// ca_license, whose private key nobody holds. "offered": the test CA is handed in as the
        /// certificate to go with ca_license, and counts for nothing since ca_license does not certify it.
        /// </summary>
        [Theory]
        [InlineData("none", "[LicenseManager]No licence.")]
        [InlineData("hex", "[LicenseManager]Malformed licence")]
        [InlineData("xml", "[LicenseManager]Malformed licence")]
        [InlineData("uncertified", "[LicenseManager]Licence not certified by ca_license.")]
        [InlineData("offered", "[LicenseManager]Licence not certified by ca_license.")]
        [InlineData("expired", "[LicenseManager]Licence expired.")]
        public void LicenceIsRefused(string kind, string reason)
        {
            // Real CA certificate, so every test-made signature below chains to a different key
            // than the one checked against.
            LicenseManager.CaLicense = Resources.ca_license;
            X509Certificate testCa = null;
            // Only the signed kinds set testCa. "expired" ends yesterday; the others end a year
            // from today.
            string licence = kind switch
            {
                "none" => string.Empty,
                "hex" => "3003020101",
                "xml" => "<License>MAMCAQE=</License>",
                "expired" => SignedByTest(DateTime.Today.AddDays(-1), out testCa),
                _ => SignedByTest(DateTime.Today.AddYears(1), out testCa),
            };
            Capture capture = new Capture();
            LoggerBase previous = LogHelper.Logger;
            // Swapped in so the refusal reason can be read back. The previous logger is restored
            // even if the check throws.
            LogHelper.Logger = capture;
            try
            {
                // Only "offered" passes the test CA as the companion certificate. Every other kind
                // passes null.
                Assert.False(LicenseManager.Instance.CheckLicenseKey(licence, kind == "offered" ? testCa : null));
            }
            finally
            {
                LogHelper.Logger = previous;
            }
            // StartsWith lets the logged line carry extra detail after the reason. The last
            // matching line is taken because earlier LicenseManager lines may precede it.
            Assert.StartsWith(reason, capture.Lines.Last(line => line.StartsWith("[LicenseManager]")));
        }

        /// <summary>
        /// Builds a licence carrying a LicenseInfo element whose DataEnd is the given day as
        /// yyyy-MM-dd. The licence certificate is issued under the name CN=ca_license but signed
        /// with a fresh key, not ca_license's. The CMS structure encapsulates the content
        /// (Generate(..., true)) and is returned as hex.
        /// </summary>
        private static string SignedByTest(DateTime dataEnd, out X509Certificate testCa)
        {
            AsymmetricCipherKeyPair caKey = NewKey();
            testCa = Certify("CN=ca_license", caKey.Public, "CN=ca_license", caKey.Private);
            AsymmetricCipherKeyPair key = NewKey();
            X509Certificate certificate = Certify("CN=licence", key.Public, "CN=ca_license", caKey.Private);

            CmsSignedDataGenerator cms = new CmsSignedDataGenerator();
            cms.AddSigner(key.Private, certificate, CmsSignedGenerator.DigestSha256);
            // Only the licence certificate is embedded; the test CA is never put in the CMS data.
            cms.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { certificate })));
            byte[] content = Encoding.UTF8.GetBytes($"<LicenseInfo DataEnd=\"{dataEnd:yyyy-MM-dd}\" />");
            return cms.Generate(new CmsProcessableByteArray(content), true).GetEncoded().ToHex();
        }

        /// <summary>
        /// Fresh 256-bit EC key pair from a new SecureRandom on each call.
        /// </summary>
        private static AsymmetricCipherKeyPair NewKey()
        {
            ECKeyPairGenerator generator = new ECKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 256));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Issuer name and signing key are passed separately, so a certificate can bear any
        /// issuer's name while signed by another key. Both certificates get serial 1. Validity runs
        /// from two days back to two years ahead, so only the licence's DataEnd decides expiry.
        /// </summary>
        private static X509Certificate Certify(string subject, AsymmetricKeyParameter publicKey, string issuer, AsymmetricKeyParameter issuerKey)
        {
            X509V3CertificateGenerator certificates = new X509V3CertificateGenerator();
            certificates.SetSerialNumber(BigInteger.One);
            certificates.SetIssuerDN(new X509Name(issuer));
            certificates.SetSubjectDN(new X509Name(subject));
            certificates.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            certificates.SetNotAfter(DateTime.UtcNow.AddYears(2));
            certificates.SetPublicKey(publicKey);
            return certificates.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", issuerKey));
        }
    }
}
