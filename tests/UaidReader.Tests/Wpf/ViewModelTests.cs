/*
 * Drives the reading-steps and readers view models through a fake that implements both the desktop
 * and the core, and raises their events directly. Invoke, InvokeWait and InvokeAsync run callbacks
 * inline, so each raised event has already updated the view model when the next assertion runs.
 * The tests raise authentication, document installation and per-file reading statuses, then
 * compare the resulting step ids and statuses against fixed expectations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UaidReader.Abstraction;
using UaidReader.Common;
using UaidReader.ElementaryFiles;
using UaidReader.Implementation;
using UaidReader.ui.Abstraction;
using UaidReader.ui.ViewModels;
using Xunit;

namespace UaidReader.Tests.Wpf
{
    /// <summary>
    /// A desktop that runs callbacks inline and a core whose events the test raises.
    /// </summary>
    internal class FakeDesktop : IAppDesktop, IAppCore
    {
        public List<ICardReader> Readers = new List<ICardReader>();

        public void OnStartup(object app) { }
        public void Invoke(Action callback) => callback();
        public void InvokeWait(Action callback) => callback();
        public Task InvokeAsync(Action callback) { callback(); return Task.CompletedTask; }
        public IEnumerable<ICardReader> GetCardReaders() => Readers;
        public event EventHandler<ICardReader> CardReaderAdded;
        public event EventHandler<ICardReader> CardReaderRemoved;
        /// <summary>
        /// Raises CardReaderAdded synchronously. It does not touch Readers, which only seeds
        /// GetCardReaders.
        /// </summary>
        public void Add(ICardReader r) => CardReaderAdded?.Invoke(this, r);
        public void Remove(ICardReader r) => CardReaderRemoved?.Invoke(this, r);

        public IEnumerable<ICardReaderDevice> CardReaderDevices => null;
        public IDocument Document => null;
        public Task<bool> CheckCardAsync(IConnection cardConnection, KeyMaterial key) => Task.FromResult(false);
        public Task<bool> ChangePinPuk(string pin, string puk, AccessType accessType) => Task.FromResult(false);
        public Task<IDocument> ScanAsync() => Task.FromResult<IDocument>(null);
        public event EventHandler<ICardReaderDevice> DeviceAdded;
        public event EventHandler<ICardReaderDevice> DeviceRemoved;
        public event EventHandler<MrtdDocumentEventArgs> DocumentInstallation;
        public event EventHandler<MrtdReaderStatusEventArgs> ReadingStatus;
        public event EventHandler<EventArgs> CardAuthenticationComplite;
        public void Install(DocumentType type) => DocumentInstallation?.Invoke(this, new MrtdDocumentEventArgs(type));
        /// <summary>
        /// d becomes the description that an Error step is expected to show.
        /// </summary>
        public void Status(EF_ReaderStatus s, int sfi, string d = "") => ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(s, sfi, d));
        public void Authenticated() => CardAuthenticationComplite?.Invoke(this, EventArgs.Empty);
    }

    internal class FakeReader : ICardReader
    {
        public FakeReader(string name) { Name = name; }
        public string Name { get; }
        public bool IsReady => true;
        public IConnection GetConnection() => null;
        public void Refresh() { }
    }

    public class ViewModelTests
    {
        [Theory]
        [InlineData(DocumentType.ID, new[] { 1, 2, 5, 7, 11, 12, 13, 32, 33, 34 })]
        [InlineData(DocumentType.TT, new[] { 1, 2, 5, 7, 11, 12, 13, 32 })]
        [InlineData(DocumentType.AC, new[] { 1, 2, 5, 7, 11, 12, 13 })]
        [InlineData(DocumentType.P, new[] { 1, 2, 5, 7, 13 })]
        public void StepsFollowDocumentType(DocumentType type, int[] groups)
        {
            var fake = new FakeDesktop();
            // ReaingStepsViewModel is used under its own name, with the fake passed as both
            // desktop and core.
            var vm = new ReaingStepsViewModel(fake, fake);
            fake.Authenticated();
            fake.Install(type);
            // Every document type is expected to get step 0 first, followed by that type's data
            // groups in order.
            Assert.Equal(groups.Prepend(0), vm.Steps.Select(s => s.Id));
            // Step 0 is OK after authentication and installation.
            Assert.Equal(DataGroupStatus.OK, vm.Steps.First().Status);
        }

        [Theory]
        [InlineData(DataGroupStatus.Wait, EF_ReaderStatus.Reading)]
        [InlineData(DataGroupStatus.OK, EF_ReaderStatus.Reading, EF_ReaderStatus.Read)]
        [InlineData(DataGroupStatus.Error, EF_ReaderStatus.Reading, EF_ReaderStatus.ReadError)]
        [InlineData(DataGroupStatus.OK, EF_ReaderStatus.Read, EF_ReaderStatus.Verification)]
        [InlineData(DataGroupStatus.OK, EF_ReaderStatus.Read, EF_ReaderStatus.Verification, EF_ReaderStatus.Verified)]
        [InlineData(DataGroupStatus.Error, EF_ReaderStatus.Read, EF_ReaderStatus.Verification, EF_ReaderStatus.VerifiedError)]
        public void ReadingStatusesBecomeStepStatuses(DataGroupStatus expected, params EF_ReaderStatus[] statuses)
        {
            var fake = new FakeDesktop();
            var vm = new ReaingStepsViewModel(fake, fake);
            fake.Install(DocumentType.ID);
            foreach (var s in statuses)
                fake.Status(s, SFI.DataGroup11, s.ToString());

            var step = vm.Steps.Single(x => x.Id == SFI.DataGroup11);
            Assert.Equal(expected, step.Status);
            if (expected == DataGroupStatus.Error)
                Assert.Equal(statuses.Last().ToString(), step.Description);
        }

        [Fact]
        public void FilesWithoutStepAreSkippedAndUnlistedGroupsAppended()
        {
            var fake = new FakeDesktop();
            var vm = new ReaingStepsViewModel(fake, fake);
            fake.Install(DocumentType.P);
            fake.Status(EF_ReaderStatus.Read, SFI.EF_SOD);
            fake.Status(EF_ReaderStatus.Read, SFI.DataGroup14);
            fake.Status(EF_ReaderStatus.Read, SFI.DataGroup3);
            // Type P lists groups 1, 2, 5, 7 and 13. Statuses for EF_SOD and DataGroup14 add no
            // step, while DataGroup3 is appended at the end.
            Assert.Equal(new[] { 0, 1, 2, 5, 7, 13, 3 }, vm.Steps.Select(s => s.Id));
        }

        [Fact]
        public void ReaderIsAddedOnceAndRemoved()
        {
            var fake = new FakeDesktop();
            var first = new FakeReader("ACS ACR38U 0");
            fake.Readers.Add(first);
            // The view model starts with the reader already returned by GetCardReaders.
            var vm = new ReadersViewModel(fake);

            // A different instance with an already listed name is expected to be ignored, so
            // Devices keeps the original instance.
            fake.Add(new FakeReader("ACS ACR38U 0"));
            var second = new FakeReader("Virtual reader 1");
            fake.Add(second);
            Assert.Equal(new[] { first, second }, vm.Devices);

            // Removing by the original instance leaves only the second reader.
            fake.Remove(first);
            Assert.Equal(new[] { second }, vm.Devices);
        }
    }
}
