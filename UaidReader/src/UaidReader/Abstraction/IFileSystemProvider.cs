/*
 * File access for dumps: start a new dump folder, write named buffers, read a file asynchronously.
 */
using System.Threading.Tasks;

namespace UaidReader.Abstraction
{
  public interface IFileSystemProvider
  {
    void DumpNewFolder();
    void EF_Dump(string name, byte[] buffer);
    Task<byte[]> GetFileBufferAsync(string filePath);

  }
}
