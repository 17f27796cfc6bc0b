/*
 * Tests for the reader program: virtual reader and card events through CardReaderManager,
 * certificate storage on disk, and CSV and XML export of an ID document. The VirtualReader
 * collection keeps these tests from running in parallel with others that drive the same virtual
 * reader. Reader and card changes are observed asynchronously, so assertions poll with WaitFor.
 * Document() supplies one sample document to both export tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using GS.SCard;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using UaidReader.Abstraction;
using UaidReader.Implementation;
using UaidReader.Model;
using UaidReader.ui.Implementation;
using UaidReader.ui.SCard;
using Xunit;
using CsvExport = UaidReader.ui.Serialization.Serialization;
using XmlExport = UaidReader.Core.Serialization.Serialization;

namespace UaidReader.Tests.Reader
{
    /// <summary>
    /// The reader program's card readers, certificates and exports.
    /// </summary>
    [Collection("VirtualReader")]
    public class ReaderTests
    {
        /// <summary>
        /// Polls up to 100 times at 50 ms, about five seconds, then checks once more, so a
        /// condition that turns true during the last sleep still passes.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void ManagerFindsTheReaderAndItsDeviceReportsTheCard()
        {
            // A temporary directory stands in for the card; its config file gives the chip a CAN.
            var card = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(card, VirtualChip.ConfigFile), "CAN=123456\n");
            // Starts from a known state: reader present, no card.
            VirtualReader.PlugReader();
            VirtualReader.RemoveCard();

            var manager = new CardReaderManager();
            ICardReaderDevice added = null, removed = null;
            int changes = 0;
            // Status changes are counted with Interlocked, so an increment made by another thread
            // is not lost before the test reads the count.
            manager.DeviceAdded += (s, e) => { added = e.Device; e.Device.OnDeviceChangeStatus += (d, a) => Interlocked.Increment(ref changes); };
            manager.DeviceRemoved += (s, e) => removed = e.Device;
            try
            {
                Assert.True(WaitFor(() => added != null));
                Assert.Equal(VirtualReader.ReaderName, added.Name);
                Assert.False(added.IsReady);

                VirtualReader.InsertCard(card);
                Assert.True(WaitFor(() => added.IsReady));
                // Exactly one status event per insertion; a second one would make this 2.
                Assert.Equal(1, changes);

                VirtualReader.RemoveCard();
                Assert.True(WaitFor(() => !added.IsReady));
                Assert.Equal(2, changes);

                VirtualReader.UnplugReader();
                Assert.True(WaitFor(() => removed != null));
                // The removed device must be the same object that was added, not a new wrapper.
                Assert.Same(added, removed);
                Assert.Empty(manager.Devices);
            }
            finally
            {
                // Leaves the reader plugged and empty for the next test in the collection.
                VirtualReader.PlugReader();
                VirtualReader.RemoveCard();
                Directory.Delete(card, true);
            }
        }

        /// <summary>
        /// Self-signed EC certificate valid one day either side of now. A random 64-bit number plus
        /// one gives a nonzero serial, so repeated runs do not collide.
        /// </summary>
        static X509Certificate MakeCertificate(string cn)
        {
            var random = new SecureRandom();
            var keys = new ECKeyPairGenerator();
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(random, 256));
            var pair = keys.GenerateKeyPair();
            var name = new X509Name("CN=" + cn);
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            gen.SetIssuerDN(name);
            gen.SetSubjectDN(name);
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(1));
            gen.SetPublicKey(pair.Public);
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", pair.Private, random));
        }

        [Fact]
        public void StorageAddsACertificateOnceFindsItBySerialAndRemovesIt()
        {
            // Sets the shared crypto provider only if no earlier test set it.
            UaidReader.Crypto.Provider ??= new CryptoProvider();
            var crt = MakeCertificate("Reader test CSCA");
            var storage = new CertificateStorage();
            // Counts files whose bytes equal this certificate's DER encoding, so a duplicate write
            // would show as 2.
            int Files() => Directory.GetFiles(DirUtils.PathToCertificates, "*.crt")
                .Count(f => File.ReadAllBytes(f).SequenceEqual(crt.GetEncoded()));

            storage.Add(crt);
            // The second Add must not write a second file.
            storage.Add(crt);
            try
            {
                Assert.Equal(1, Files());
                Assert.Contains(crt, storage.Certificates);
                // A new storage reads the directory again, which proves the certificate was
                // persisted.
                Assert.Contains(crt, new CertificateStorage().Certificates);
                var serial = crt.SerialNumber.ToByteArrayUnsigned();
                // Matches by the last four bytes of the unsigned serial; for an 8-byte serial,
                // Skip(4) keeps bytes 4 to 7. A serial shorter than four bytes gives a negative
                // count, and Skip then keeps the whole array.
                Assert.Contains(crt, storage.GetMatches(serial.Skip(serial.Length - 4).ToArray()));
            }
            finally
            {
                storage.Remove(crt);
            }
            Assert.Equal(0, Files());
            Assert.DoesNotContain(crt, storage.Certificates);
        }

        /// <summary>
        /// The place of work holds both quotes and a comma, to exercise CSV quoting. The tax number
        /// is left unset.
        /// </summary>
        static IDDocument Document()
        {
            return new IDDocument
            {
                Type = UaidReader.Common.DocumentType.ID,
                Number = "000123456",
                LastNameNative = "Іваненко",
                FirstNameNative = "Ірина",
                LastNameEng = "IVANENKO",
                FirstNameEng = "IRYNA",
                Sex = UaidReader.Common.SexType.Female,
                Birth = new DateTime(1990, 2, 3),
                PlaceOfWork = "ТОВ \"Ромашка\", Київ",
                RegistrationPlaces = new Registrations
                {
                    new Registration { Value = "м. Київ; вул. Хрещатик, 1", Date = new DateTime(2020, 5, 6) },
                },
            };
        }

        [Fact]
        public void CsvExportWritesLabelsAndQuotedValuesInWindows1251()
        {
            // Without this provider, code page 1251 is unavailable on .NET Core and GetEncoding
            // throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var output = new MemoryStream();

            Assert.True(CsvExport.WriteObjectAsCsv(Document(), output));

            var bytes = output.ToArray();
            Assert.Contains((byte)0xB2, bytes); // 'І' in Windows-1251
            var lines = Encoding.GetEncoding(1251).GetString(bytes).Split("\r\n");
            Assert.Equal(new[]
            {
                "Прізвище (українською мовою),Іваненко",
                "Ім’я (українською мовою),Ірина",
                "Прізвище (транслітероване латиницею),IVANENKO",
                "Ім’я (транслітероване латиницею),IRYNA",
                "Стать,жіноча",
                "Дата народження,03 02 1990",
            }, lines.Take(6));
            // The value is wrapped in quotes and its inner quotes doubled, because it contains
            // quotes and a comma.
            Assert.Contains("Місце роботи,\"ТОВ \"\"Ромашка\"\", Київ\"", lines);
            // place > 0 means the row was found and is not the first line. The registration date
            // row must come right after it.
            int place = Array.IndexOf(lines, "Місце реєстрації,\"м. Київ; вул. Хрещатик, 1\"");
            Assert.True(place > 0);
            Assert.Equal("Дата внесення змін місця реєстрації,06 05 2020", lines[place + 1]);
            // The tax number, never set in Document(), is written with the placeholder value.
            Assert.Contains("РНОКПП,Відсутній", lines);
        }

        [Fact]
        public void XmlExportNamesTheElementsOfTheDataContractsInOrder()
        {
            var output = new MemoryStream();

            Assert.True(XmlExport.WriteObjectAsXml(Document(), output));

            // A leading byte order mark is stripped before parsing.
            var root = XDocument.Parse(Encoding.UTF8.GetString(output.ToArray()).TrimStart('\uFEFF')).Root;
            // Base contract members first (PersonalData, PersonalDetails, TTDocument, IDDocument),
            // each by Order; empty members are left out.
            Assert.Equal("ID", root.Name.LocalName);
            Assert.Equal(new[] { "f4", "f5", "f6", "f7", "f16", "f17", "f18", "f1", "f2", "f23", "f10", "f15" },
                root.Elements().Select(e => e.Name.LocalName));
            // The one registration becomes a single reg element with value then date. The date is
            // written day, month, year, as in the CSV.
            var reg = Assert.Single(root.Element("f10").Elements());
            Assert.Equal("reg", reg.Name.LocalName);
            Assert.Equal(new[] { "value", "date" }, reg.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("06 05 2020", reg.Element("date").Value);
            Assert.Equal("Відсутній", root.Element("f15").Value);
        }
    }
}
