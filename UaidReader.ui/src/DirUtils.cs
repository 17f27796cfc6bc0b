/*
 * Builds the paths of the application's folders under the machine-wide application data folder,
 * plus two paths relative to the executable's base directory. Each folder getter computes its path
 * again and calls Directory.CreateDirectory, which does nothing when the folder already exists, so
 * callers can write into the result at once.
 */
using System;
using System.IO;

namespace UaidReader
{
    /// <summary>
    /// All folder properties return paths ending in a separator, so callers append a bare file name
    /// by plain concatenation.
    /// </summary>
    public static class DirUtils
    {
        private const string AppId = "IDReaderUA";

        public static string DataFolder
        {
            get
            {
                string path = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}{Path.DirectorySeparatorChar}{AppId}{Path.DirectorySeparatorChar}";
                Directory.CreateDirectory(path);

                return path;
            }
        }

        public static string PathToFile(string FileName)
        {
            return $"{DataFolder}{FileName}";
        }

        public static string PathToCertificates
        {
            get
            {
                string path = $"{DataFolder}{"certificates"}{Path.DirectorySeparatorChar}";
                Directory.CreateDirectory(path);

                return path;
            }
        }

        public static string PathToBSICerts
        {
            get
            {
                string path = $"{DataFolder}{"cvcerts"}{Path.DirectorySeparatorChar}";
                Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// Путь к папке для сохранения данных с документа.
        /// </summary>
        public static string PathToDump
        {
            get
            {
                // The stamp has minute resolution, so all reads within one minute share a dump
                // folder. Its format is a two-digit year, month and day joined by dashes, then the
                // hour and minute joined by underscores.
                string path = $"{DataFolder}{"dump"}{Path.DirectorySeparatorChar}{DateTime.Now.ToString("yy-MM-dd_HH_mm")}{Path.DirectorySeparatorChar}";
                Directory.CreateDirectory(path);

                return path;
            }
        }

        public static string PathToTessData
        {
            // Unlike the folders above, this path has no trailing separator and the folder is not
            // created.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata"); }
        }

        public static string StartupPath
        {
            // GetDirectoryName drops the last path segment; when BaseDirectory ends in a
            // separator, only that separator is removed.
            get { return Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory); }
        }
    }
}
