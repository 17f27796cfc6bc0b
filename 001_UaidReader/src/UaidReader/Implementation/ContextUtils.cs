using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UaidReader.Abstraction;

namespace UaidReader.Implementation
{
    public class EFResponse : IDisposable
    {
        public bool IsOk { get; set; }
        public byte[] Data { get; set; }
        public ushort Status { get; set; }
        public void Dispose() { }
    }

    public static class ContextUtils
    {
        public static Task<EFResponse> ReadEFAsync(IApduContext context, int sfi) => throw new NotImplementedException();
        public static Task<IEnumerable<byte[]>> ReadEFGroupsAsync(IApduContext context, int sfi) => throw new NotImplementedException();
    }

    public static class BacFactory
    {
        public static Task<IApduContext> CreateSession(IApduContext context, KeyMaterial key, Dictionary<int, byte[]> cookies) => throw new NotImplementedException();
    }

    public static class PaceFactory
    {
        public static Task<IApduContext> CreateSession(IApduContext context, KeyMaterial key, Dictionary<int, byte[]> cookies) => throw new NotImplementedException();
    }

    public static class TerminalAuthentication
    {
        public static Task<bool> InitializeAsync(IApduContext context, BSI.Abstraction.IStorage storage, Dictionary<int, byte[]> cookies) => throw new NotImplementedException();
    }

    public abstract class CryptApduContext : IApduContext
    {
        public IApduContext InternalContext { get; protected set; }
        public abstract Apdu.ApduResponse Transmit(Apdu.ApduCommand command);
        public abstract Task<Apdu.ApduResponse> TransmitAsync(Apdu.ApduCommand command);
    }

    public class TripleDESSessionContext : CryptApduContext
    {
        public TripleDESSessionContext(IApduContext context, byte[] sharedSecret) { InternalContext = context; }
        public override Apdu.ApduResponse Transmit(Apdu.ApduCommand command) => throw new NotImplementedException();
        public override Task<Apdu.ApduResponse> TransmitAsync(Apdu.ApduCommand command) => throw new NotImplementedException();
    }

    public class AESSessionContext : CryptApduContext
    {
        public AESSessionContext(IApduContext context, int keyLength, byte[] sharedSecret) { InternalContext = context; }
        public override Apdu.ApduResponse Transmit(Apdu.ApduCommand command) => throw new NotImplementedException();
        public override Task<Apdu.ApduResponse> TransmitAsync(Apdu.ApduCommand command) => throw new NotImplementedException();
    }

    public class CryptoProvider
    {
    }
}
