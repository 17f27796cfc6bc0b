/*
 * Sample descriptions are turned into card file trees by the card maker. Their signer certificates
 * are copied into the program's certificates folder for the life of the fixture. Each test inserts
 * a card folder into the virtual reader, polls the reader manager until a device is ready, opens
 * the card through AppCore.CheckCardAsync with a chosen key, and reads it with ScanAsync. The
 * checks cover decoded fields, signature states and the ReadingStatus events that AppCore raises
 * per data group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Asn1;
using BSI.Abstraction;
using CardMaker;
using GS.SCard;
using UaidReader.Abstraction;
using UaidReader.Common;
using UaidReader.ElementaryFiles;
using UaidReader.Exceptions;
using UaidReader.Implementation;
using UaidReader.Model;
using UaidReader.Tests.Wpf;
using UaidReader.ui.Abstraction;
using UaidReader.ui.Implementation;
using UaidReader.ui.SCard;
using UaidReader.ui.ViewModels;
using Xunit;

namespace UaidReader.Tests.EndToEnd
{
    /// <summary>
    /// The sample cards made once by the card maker (its CSCA and record signer go into the
    /// program's certificates folder and are removed afterwards), a second terminal chain under a
    /// CVCA of the same name that no card trusts, and the program's reader manager over the
    /// virtual reader.
    /// </summary>
    public sealed class VirtualCards : IDisposable
    {
        /// <summary>
        /// The GUID-named folder keeps runs apart.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "uaid-e2e-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This list holds the full path of each file copied into the certificates folder, so
        /// Dispose deletes exactly those files.
        /// </summary>
        readonly List<string> certificates = new List<string>();
        public readonly CardReaderManager Manager = new CardReaderManager();

        public VirtualCards()
        {
            // As the program's start sets them.
            UaidReader.Crypto.Provider = new CryptoProvider();
            FileSystem.Provider = null;
            foreach (var name in new[] { "id-card", "passport", "ac-certificate" }) Make(name, Sample(name));
            // This second card from the id-card sample gets its own keys and chain. Only its
            // terminal folder is used, as the foreign chain in the last test.
            Make("other", Sample("id-card"));
        }

        public static string Sample(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "samples", name + ".txt"));

        public string Make(string name, string description)
        {
            var folder = Path.Combine(Root, name);
            // The certificates folder is the machine's, shared with every other run: only the
            // files made here are put there and taken away again.
            var made = Path.Combine(Root, name + ".crt");
            // The maker writes the card's files into folder and its certificates into the
            // directory made, whose files are copied next.
            Maker.Make(new Description(description), folder, made);
            foreach (var file in Directory.GetFiles(made))
            {
                certificates.Add(Path.Combine(DirUtils.PathToCertificates, Path.GetFileName(file)));
                // The path is recorded before the copy, and any file of the same name is
                // overwritten.
                File.Copy(file, certificates[^1], true);
            }
            return folder;
        }

        public void Dispose()
        {
            foreach (var file in certificates) File.Delete(file);
            // This also removes cards that tests added through Make.
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Documents read end to end as the program joins its parts: AppCore over 003's reader
    /// manager and device on the virtual reader, MrtdContext, the decoder and VerificationContext
    /// with the program's CertificateStorage. The virtual reader is one for the process: tests that
    /// use it share the "VirtualReader" collection, so they do not run at the same time.
    /// </summary>
    [Collection("VirtualReader")]
    public class ReadDocumentTests : IClassFixture<VirtualCards>
    {
        readonly VirtualCards cards;
        /// <summary>
        /// xUnit builds a new instance for each test, so events holds only that test's reads. The
        /// lock covers adds coming from the event handler.
        /// </summary>
        readonly List<MrtdReaderStatusEventArgs> events = new List<MrtdReaderStatusEventArgs>();

        public ReadDocumentTests(VirtualCards cards)
        {
            this.cards = cards;
        }

        AppCore Core(IStorage bsi = null)
        {
            // Each call gives a fresh AppCore over the shared manager. When bsi is given, it is
            // the terminal storage used for terminal authentication.
            var core = new AppCore(cards.Manager, new ParcerContext(), new VerificationContext(new CertificateStorage()), bsi);
            core.ReadingStatus += (s, e) => { lock (events) events.Add(e); };
            return core;
        }

        /// <summary>Puts the card in the reader and waits until the manager reports it ready.</summary>
        async Task<ICardReaderDevice> Insert(string folder)
        {
            VirtualReader.InsertCard(folder);
            // The loop polls up to 100 times at 50 ms, about five seconds.
            for (int i = 0; i < 100; i++)
            {
                var device = cards.Manager.Devices.FirstOrDefault(d => d.IsReady);
                if (device != null) return device;
                await Task.Delay(50);
            }
            throw new TimeoutException("no card reader with a card");
        }

        static KeyMaterial Key(string sample, AccessType access)
        {
            var d = new Description(VirtualCards.Sample(sample));
            var mrz = d.MrzInformation;
            // MrzInformation holds the number, birth date and expiry, each with its check digit,
            // so its 10, 7 and 7 characters form the BAC key, as in "0004123451", "9003093",
            // "3003082".
            if (access == AccessType.BacMrz) return new BacKeyMaterial(mrz.Substring(0, 10), mrz.Substring(10, 7), mrz.Substring(17, 7));
            if (access == AccessType.PaceMrz) return new PaceKeyMaterial(mrz, access);
            // PacePin1 takes the PIN entry, PaceCan takes CAN, and any other access type takes
            // PUK.
            return new PaceKeyMaterial(d[access == AccessType.PaceCan ? "CAN" : access == AccessType.PacePin1 ? "PIN" : "PUK"], access);
        }

        async Task<IDocument> Read(string folder, KeyMaterial key, AppCore core)
        {
            var device = await Insert(folder);
            Assert.True(await core.CheckCardAsync(device, key));
            return await core.ScanAsync();
        }

        /// <summary>
        /// Numbers come in arrival order, over every read the test has made so far.
        /// </summary>
        IEnumerable<int> Groups(EF_ReaderStatus status) => events.Where(e => e.Status == status).Select(e => e.DataGropNumber);

        [Theory]
        [InlineData(AccessType.PaceCan)]
        [InlineData(AccessType.PacePin1)]
        [InlineData(AccessType.PaceMrz)]
        [InlineData(AccessType.BacMrz)]
        public async Task IdCard_IsReadWholeAndVerified_WithEachKey(AccessType access)
        {
            var core = Core();
            // The view model listens to the same core and records one step per stage.
            var steps = new ReaingStepsViewModel(new FakeDesktop(), core);

            var id = Assert.IsType<IDDocument>(await Read(Path.Combine(cards.Root, "id-card"), Key("id-card", access), core));

            Assert.Equal(new object[] { "000412345", "ШЕВЧЕНКО", "ТАРАС", "ГРИГОРОВИЧ", "SHEVCHENKO", "TARAS", SexType.Male, "19900309-01234" },
                new object[] { id.Number, id.LastNameNative, id.FirstNameNative, id.MiddleNameNative, id.LastNameEng, id.FirstNameEng, id.Sex, id.RegistryNumber });
            Assert.Equal(new[] { "М. КИЇВ", "KYIV", "8031", "8031", "М. КИЇВ", "KYIV", "ЗАЯВА" },
                new[] { id.PalaceOfBirth, id.PalaceOfBirthEng, id.Authority, id.AuthorityEng, id.PlaceOfIssue, id.PlaceOfIssueEng, id.BasisOfIssue });
            Assert.Equal(new[] { new DateTime(1990, 3, 9), new DateTime(2020, 3, 9), new DateTime(2030, 3, 9) }, new[] { id.Birth, id.DateOfIssue, id.Expiry });
            Assert.Equal(new[] { "М. КИЇВ, ВУЛ. ХРЕЩАТИК, 1, КВ. 2", "М. ЛЬВІВ, ПЛ. РИНОК, 5" }, id.RegistrationPlaces.Select(r => r.Value));
            Assert.Equal(new DateTime?[] { new DateTime(2020, 4, 1), new DateTime(2023, 6, 15) }, id.RegistrationPlaces.Select(r => r.Date));
            Assert.Equal(new[] { "ШЕВЧЕНКО ОКСАНА ПЕТРІВНА", "РОЗІРВАННЯ ШЛЮБУ" }, id.Marriages.Select(r => r.Value));
            Assert.Equal(new DateTime?[] { new DateTime(2015, 8, 20), new DateTime(2019, 2, 11) }, id.Marriages.Select(r => r.Date));
            Assert.Equal(("М. ЛЬВІВ, ПЛ. РИНОК, 5", "РОЗІРВАННЯ ШЛЮБУ"), (id.LastRegistrationPlace.Value, id.LastMarriage.Value));
            Assert.True(id.RegistrationTax.IsValid && !id.RegistrationTax.IsRejected);
            Assert.Equal("3265012345", id.RegistrationTax.Number);
            // Each image must start with the PNG signature 89 50 4E 47.
            foreach (var image in new[] { id.FacialImageBuffer, id.PhotoBuffer, id.SignBuffer })
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, image.Take(4));

            // The document signatures seen through ISODInfo and IDSTUInfo, and the signature of
            // every registration and marriage record, must all be verified.
            var signatures = new[] { ((ISODInfo)id).Signature, ((IDSTUInfo)id).Signature }
                .Concat(id.RegistrationPlaces.Select(r => r.Signature)).Concat(id.Marriages.Select(m => m.Signature));
            Assert.All(signatures, s => Assert.Equal(ValidState.Verified, s.State));
            Assert.Equal(new[] { 1, 2, 5, 7, 11, 12, 13, 0x22 }, Groups(EF_ReaderStatus.Verified));
            Assert.Empty(Groups(EF_ReaderStatus.VerifiedError).Concat(Groups(EF_ReaderStatus.ReadError)));
            // Steps 0, 0x20 and 0x21 appear here but raise no Verified event.
            Assert.Equal(new[] { 0, 1, 2, 5, 7, 11, 12, 13, 0x20, 0x21, 0x22 }, steps.Steps.Select(s => s.Id));
            Assert.All(steps.Steps, s => Assert.Equal(DataGroupStatus.OK, s.Status));
        }

        [Fact]
        public async Task WrongKeys_AreRefused_PinCountsDownAndBlocks()
        {
            var core = Core();
            var device = await Insert(Path.Combine(cards.Root, "id-card"));

            // A refused CAN reports -1, whereas a refused PIN reports how many attempts remain.
            var can = await Assert.ThrowsAsync<AccessException>(() => core.CheckCardAsync(device, new PaceKeyMaterial("000000", AccessType.PaceCan)));
            Assert.Equal(-1, can.AttemptsRemaining);
            await Assert.ThrowsAsync<AccessException>(() => core.CheckCardAsync(device, new BacKeyMaterial("0004123451", "9003093", "3003082")));
            // The wrong PIN lowers the count to 2 and then to 1; the third attempt locks the card,
            // after which even the right PIN is refused while CAN still opens it.
            foreach (var left in new[] { 2, 1 })
                Assert.Equal(left, (await Assert.ThrowsAsync<AccessException>(() => core.CheckCardAsync(device, new PaceKeyMaterial("9999", AccessType.PacePin1)))).AttemptsRemaining);
            await Assert.ThrowsAsync<CardLockException>(() => core.CheckCardAsync(device, new PaceKeyMaterial("9999", AccessType.PacePin1)));
            await Assert.ThrowsAsync<CardLockException>(() => core.CheckCardAsync(device, Key("id-card", AccessType.PacePin1)));

            Assert.True(await core.CheckCardAsync(device, Key("id-card", AccessType.PaceCan)));
            Assert.IsType<IDDocument>(await core.ScanAsync());
        }

        /// <summary>
        /// A card whose DG11 was changed after signing (its tax number refused): DG11 is
        /// reported VerifiedError, its changed value is still shown and the read goes on.
        /// </summary>
        [Fact]
        public async Task ChangedDataGroup_IsReportedVerifiedError_AndTheReadGoesOn()
        {
            // A new card is made with a tax refusal in place of the tax number. Then the first
            // KYIV in its DG11 file becomes LVIV. The length is unchanged, so every TLV stays
            // valid and only the signed hash stops matching.
            var folder = cards.Make("changed", VirtualCards.Sample("id-card").Replace("TAX: 3265012345", "TAX_REFUSAL: АА123456 | 2010-05-04"));
            var dg11 = Path.Combine(folder, "0B");
            var text = File.ReadAllBytes(dg11);
            int at = text.AsSpan().IndexOf("KYIV"u8);
            "LVIV"u8.CopyTo(text.AsSpan(at));
            File.WriteAllBytes(dg11, text);

            var id = Assert.IsType<IDDocument>(await Read(folder, Key("id-card", AccessType.PaceCan), Core()));

            // Only DG11 fails verification. Its changed value is still returned, and the other
            // groups still decode.
            Assert.Equal(new[] { SFI.DataGroup11 }, Groups(EF_ReaderStatus.VerifiedError));
            Assert.Equal("LVIV", id.PalaceOfBirthEng);
            Assert.Equal("ЗАЯВА", id.BasisOfIssue);
            Assert.Equal(2, id.Marriages.Count);
            Assert.True(id.RegistrationTax.IsRejected);
            Assert.Equal("АА123456", id.RegistrationTax.RejectionNumber);
            Assert.Equal(new DateTime(2010, 5, 4), id.RegistrationTax.RejectionDate);
        }

        [Theory]
        [InlineData("passport", AccessType.BacMrz)]
        [InlineData("passport", AccessType.PaceCan)]
        [InlineData("ac-certificate", AccessType.PaceCan)]
        public async Task PassportAndAc_TakeTheirOwnPaths(string sample, AccessType access)
        {
            // A passport verifies groups 1, 2, 5, 7 and 13; the AC certificate adds 11 and 12.
            // Neither may report a verification or read error.
            var document = await Read(Path.Combine(cards.Root, sample), Key(sample, access), Core());

            Assert.Equal(ValidState.Verified, ((ISODInfo)document).Signature.State);
            Assert.Empty(Groups(EF_ReaderStatus.VerifiedError).Concat(Groups(EF_ReaderStatus.ReadError)));
            if (document is Passport passport)
            {
                Assert.Equal(new[] { "FA123456", "SHEVCHENKO", "TARAS", "1990030901234" }, new[] { passport.Number, passport.LastNameEng, passport.FirstNameEng, passport.RegistryNumber });
                Assert.Equal(new DateTime(2019, 5, 11), passport.DateOfIssue);
                Assert.NotNull(passport.PhotoBuffer);
                Assert.Equal(new[] { 1, 2, 5, 7, 13 }, Groups(EF_ReaderStatus.Verified));
            }
            else
            {
                var ac = Assert.IsType<ACDocument>(document);
                // The AC document carries no place of birth, so PalaceOfBirth is expected to be
                // null.
                Assert.Equal(new[] { "AC0012345", "КОВАЛЕНКО", "ОЛЕНА", "ІВАНІВНА", "АВІАКОМПАНІЯ МАУ", "UIA", null, "ПІЛОТ", "PILOT", "КОМАНДИР", "CAPTAIN", "ДЕРЖАВІАСЛУЖБА" },
                    new[] { ac.Number, ac.LastNameNative, ac.FirstNameNative, ac.MiddleNameNative, ac.PlaceOfWork, ac.PlaceOfWorkEng, ac.PalaceOfBirth, ac.Profession, ac.ProfessionEng, ac.Position, ac.PositionEng, ac.Authority });
                Assert.Equal(new[] { new DateTime(2023, 1, 20), new DateTime(2028, 1, 20) }, new[] { ac.DateOfIssue, ac.Expiry });
                Assert.NotNull(ac.AuthoritySignBuffer);
                Assert.Equal(new[] { 1, 2, 5, 7, 11, 12, 13 }, Groups(EF_ReaderStatus.Verified));
            }
        }

        [Fact]
        public async Task ChangedPin_OpensTheCard_AndTheOldOneNoLonger()
        {
            var core = Core();
            await Read(Path.Combine(cards.Root, "id-card"), Key("id-card", AccessType.PacePin1), core);
            // The PIN session opened by Read is used to set the new PIN 5678, with the second
            // argument left empty.
            Assert.True(await core.ChangePinPuk("5678", "", AccessType.PacePin1));

            // The card stays inserted, so the first device is the one just used.
            var device = cards.Manager.Devices.First();
            var old = await Assert.ThrowsAsync<AccessException>(() => core.CheckCardAsync(device, Key("id-card", AccessType.PacePin1)));
            // One wrong attempt with the old PIN leaves 2 on the counter.
            Assert.Equal(2, old.AttemptsRemaining);
            Assert.True(await core.CheckCardAsync(device, new PaceKeyMaterial("5678", AccessType.PacePin1)));
            Assert.Equal("000412345", (await core.ScanAsync()).Number);
        }

        /// <summary>
        /// Chip authentication as DG14 says (ECDH AES, DH 3DES, ECDH 3DES), terminal
        /// authentication with the maker's chain, then DG3. A chain under another CVCA of the same
        /// name fails TA: DG3 is not read, the rest still is.
        /// </summary>
        [Theory]
        [InlineData("id-card", AccessType.PaceCan, "id-card", 2)]
        [InlineData("passport", AccessType.BacMrz, "passport", 2)]
        [InlineData("ac-certificate", AccessType.PaceCan, "ac-certificate", 1)]
        [InlineData("id-card", AccessType.PaceCan, "other", 0)]
        public async Task Fingerprints_AreReadOnlyAfterTerminalAuthentication(string sample, AccessType access, string chain, int fingerprints)
        {
            // The chain comes from the chain sample's maker output, so "other" gives a chain the
            // inserted card does not know.
            var bsi = CvStorage.Load(Path.Combine(cards.Root, chain, Maker.TerminalFolder));

            var document = (PersonalImages)await Read(Path.Combine(cards.Root, sample), Key(sample, access), Core(bsi));

            // Event 2001 ends as Read for every card and chain. Event 2002 ends as Read only where
            // fingerprints are expected, and as ReadError for the foreign chain.
            Assert.Equal(EF_ReaderStatus.Read, events.Last(e => e.DataGropNumber == 2001).Status);
            Assert.Equal(fingerprints > 0 ? EF_ReaderStatus.Read : EF_ReaderStatus.ReadError, events.Last(e => e.DataGropNumber == 2002).Status);
            // FingerprintsImage is null when DG3 was not read and then counts as 0. The id-card
            // and passport samples hold two images, the AC certificate one.
            Assert.Equal(fingerprints, document.FingerprintsImage?.Count ?? 0);
            Assert.Equal(fingerprints > 0, Groups(EF_ReaderStatus.Verified).Contains(SFI.DataGroup3));
            Assert.All(document.FingerprintsImage ?? new Fingerprints(), f => Assert.Equal(0x89, f[0]));
            Assert.Contains(SFI.DataGroup13, Groups(EF_ReaderStatus.Verified));
            // Only the id-card sample carries a tax registration.
            Assert.Equal(sample == "id-card", (document as IDDocument)?.RegistrationTax != null);
        }
    }
}
