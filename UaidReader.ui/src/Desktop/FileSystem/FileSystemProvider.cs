/*
 * Reads files into byte arrays and writes buffers out as hex text. It also saves document files
 * into a dump folder chosen on first use. EF_Dump sets that folder lazily through
 * DirUtils.PathToDump and then saves through SaveDataToFile, so every later dump from the same
 * provider goes to the same timestamped folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UaidReader.Abstraction;
using UaidReader.Common;

namespace UaidReader.Desktop.FileSystem
{
    public class FileSystemProvider : IFileSystemProvider
    {
        public async Task<byte[]> GetFileBufferAsync(string filePath)
        {

            // FileMode.Open throws when the file is missing. The buffer is sized to the whole
            // file, and ReadExactlyAsync fills it or throws, so an empty file yields an empty
            // array.
            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                byte[] buffer = new byte[fs.Length];
                await fs.ReadExactlyAsync(buffer, 0, buffer.Length);

                return buffer;
            }
            
        }

        public bool SaveDataToFile(string filePath, byte[] buffer, DataFormat format)
        {
            // An empty buffer returns false before any file is created or truncated.
            if (buffer.Length == 0)
                return false;

            try
            {
                using (FileStream stream = new FileStream(filePath, System.IO.FileMode.Create))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    // For the bytes 0x0A and 0xFF, BitConverter gives "0A-FF"; replacing the
                    // dashes writes the single line "0A FF".
                    string str = BitConverter.ToString(buffer).Replace('-', ' ');
                    writer.WriteLine(str);
                    writer.Flush();

                    return true;
                }
            }
            catch
            {
                // Any I/O failure is reported as false instead of an exception.
                return false;
            }
        }


#region Document Dump
        /// <summary>
        /// Путь к папке для сохранения данных с документа.
        /// </summary>
        public string DumpFolder { get; set; }

        public void DumpNewFolder()
        {
            this.DumpFolder = DirUtils.PathToDump;
        }

        public void EF_Dump(string name, byte[] buffer)
        {
            if (String.IsNullOrWhiteSpace(this.DumpFolder))
            {
                this.DumpNewFolder();
            }

            // The name is appended by plain concatenation, which relies on DumpFolder ending in a
            // separator, as the DirUtils folder paths do.
            this.SaveDataToFile($"{this.DumpFolder}{name}", buffer, DataFormat.Hex);
        }

#endregion
    }
}
