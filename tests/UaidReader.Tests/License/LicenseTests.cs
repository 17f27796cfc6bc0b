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
        private class Capture : LoggerBase
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public override void Log(string message) => Lines.Enqueue(message);
        }

        [Fact]
        public async Task OnlineActivationEndsInTheServersRefusal()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = LicenseServer.Program.Start($"http://127.0.0.1:{port}/");
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("LicenseServer");
            config.AppSettings.Settings.Add("LicenseServer", $"http://127.0.0.1:{port}/");
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            try
            {
                OnlineActivationException e = await Assert.ThrowsAsync<OnlineActivationException>(
                    () => new OnlineActivation().ActivateAsync(new Request { LicenseKey = string.Empty, RegisterKey = "AB12-CD34-EF56-GH78" }));
                Assert.Equal(Resources.ServerNotResponse_101, e.Message);
            }
            finally
            {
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

            RecipientInformation recipient = Assert.Single(new CmsEnvelopedData(data).GetRecipientInfos().GetRecipients().Cast<RecipientInformation>());
            Assert.True(ca.IssuerDN.Equivalent(recipient.RecipientID.Issuer));
            Assert.Equal(ca.SerialNumber, recipient.RecipientID.SerialNumber);
            Assert.DoesNotContain("AB12-CD34", Encoding.ASCII.GetString(data));
        }

        [Fact]
        public void RegistrationKeyIsJoinedAndSplitThroughLicenseManager()
        {
            string saved = LicenseManager.Instance.GetRegKey();
            // No window here: the next step is not shown.
            NavigationManager navigation = new NavigationManager(action => Task.CompletedTask, page => { });
            try
            {
                RegKeyViewModel entered = new RegKeyViewModel(navigation) { RegisterKey1 = "AB12", RegisterKey2 = "CD34", RegisterKey3 = "EF56", RegisterKey4 = "GH78" };
                entered.NextCommand.Execute(null);
                Assert.Equal("AB12-CD34-EF56-GH78", LicenseManager.Instance.GetRegKey());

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
        /// the test whose self-signed certificate even bears ca_license's name; none is certified by
        /// ca_license, whose private key nobody holds.
        /// </summary>
        [Theory]
        [InlineData("none", "[LicenseManager]No licence.")]
        [InlineData("hex", "[LicenseManager]Malformed licence")]
        [InlineData("xml", "[LicenseManager]Malformed licence")]
        [InlineData("uncertified", "[LicenseManager]Licence not certified by ca_license.")]
        [InlineData("expired", "[LicenseManager]Licence expired.")]
        public void LicenceIsRefused(string kind, string reason)
        {
            LicenseManager.CaLicense = Resources.ca_license;
            string licence = kind switch
            {
                "none" => string.Empty,
                "hex" => "3003020101",
                "xml" => "<License>MAMCAQE=</License>",
                "uncertified" => SignedByTest(DateTime.Today.AddYears(1)),
                _ => SignedByTest(DateTime.Today.AddDays(-1)),
            };
            Capture capture = new Capture();
            LoggerBase previous = LogHelper.Logger;
            LogHelper.Logger = capture;
            try
            {
                Assert.False(LicenseManager.Instance.CheckLicenseKey(licence, null));
            }
            finally
            {
                LogHelper.Logger = previous;
            }
            Assert.StartsWith(reason, capture.Lines.Last(line => line.StartsWith("[LicenseManager]")));
        }

        private static string SignedByTest(DateTime dataEnd)
        {
            ECKeyPairGenerator generator = new ECKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 256));
            AsymmetricCipherKeyPair key = generator.GenerateKeyPair();
            X509Name name = new X509Name("CN=ca_license");
            X509V3CertificateGenerator certificates = new X509V3CertificateGenerator();
            certificates.SetSerialNumber(BigInteger.One);
            certificates.SetIssuerDN(name);
            certificates.SetSubjectDN(name);
            certificates.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            certificates.SetNotAfter(DateTime.UtcNow.AddYears(2));
            certificates.SetPublicKey(key.Public);
            X509Certificate certificate = certificates.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", key.Private));

            CmsSignedDataGenerator cms = new CmsSignedDataGenerator();
            cms.AddSigner(key.Private, certificate, CmsSignedGenerator.DigestSha256);
            cms.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { certificate })));
            byte[] content = Encoding.UTF8.GetBytes($"<LicenseInfo DataEnd=\"{dataEnd:yyyy-MM-dd}\" />");
            return cms.Generate(new CmsProcessableByteArray(content), true).GetEncoded().ToHex();
        }
    }
}
