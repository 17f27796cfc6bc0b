using System;
using System.Threading.Tasks;
using UaidReader.Abstraction;
using UaidReader.ui.Abstraction;

namespace UaidReader.ui.Implementation
{
    public class VerificationContext : IVerificationContext
    {
        private readonly ICertificateStorage Storage;

        public VerificationContext(ICertificateStorage storage)
        {
            this.Storage = storage;
        }

        public Task<ISignatureInformation> LoadSodAsync(byte[] SigBuffer) => throw new NotImplementedException();

        public Task<ISignatureInformation> LoadDstuAsync(byte[] SigBuffer) => throw new NotImplementedException();

        public Task<bool> MatchDataGroupAsync(int sfi, byte[] dataGroupBuffer) => throw new NotImplementedException();

        public Task<ISignatureInformation> VerifyDataGroupAsync(int sfi, byte[] dataGroupBuffer) => throw new NotImplementedException();
    }
}
