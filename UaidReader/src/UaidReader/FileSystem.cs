namespace UaidReader
{
    using System.Threading.Tasks;
    using UaidReader.Abstraction;

    /// <summary>
    /// File access facade. Calls are skipped without a provider, except GetFileBufferAsync.
    /// </summary>
    public static class FileSystem
    {
        // Записать в свойство платформо-специфичный провайдер.
        public static IFileSystemProvider Provider { get; set; }

        public static void DumpNewFolder()
        {
            Provider?.DumpNewFolder();
        }

        public static Task EF_dump(string name, byte[] buffer)
        {
            LogHelper.Log("222222222222");
            // The provider writes the dump before this returns; a failed write is not reported.
            Provider?.EF_Dump(name, buffer);
            LogHelper.Log("3333333333333");
            return Task.FromResult(true);
        }

        public static async Task<byte[]> GetFileBufferAsync(string filePath)
        {
            // With no provider, this awaits null and throws NullReferenceException.
            return await Provider?.GetFileBufferAsync(filePath);
        }
    }
}
