/*
 * Keeps a set of X.509 certificates that mirrors the .crt files in DirUtils.PathToCertificates,
 * parsed into a BouncyCastle collection store. The constructor loads the folder once. Add and
 * Remove change files on disk and then rebuild the whole store from the folder, so the store holds
 * only what could be parsed from disk. Lookups go through GetMatches, which accepts a byte array
 * of trailing serial-number bytes, a BouncyCastle selector, or null for every certificate.
 */
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using UaidReader;
using UaidReader.Extensions;
using UaidReader.ui.Abstraction;
using System.IO;

namespace UaidReader.ui.Implementation
{
    public class CertificateStorage : ICertificateStorage
    {
        /// <summary>
        /// Replaced as a whole on each reload, so lookups read whichever store instance is current.
        /// </summary>
        private IX509Store X509Certs { get; set; }

        public IEnumerable<X509Certificate> Certificates
        {
            get { return GetMatches(null); }
        }

        private void LoadCertificateFromDir()
        {
            X509CertificateParser parser = new X509CertificateParser();
            List<X509Certificate> crts = new List<X509Certificate>();

            // Files that fail to parse are logged and skipped, so one bad file does not stop the
            // rest from loading.
            var files = Directory.GetFiles(DirUtils.PathToCertificates, "*.crt");
            foreach (var item in files)
            {
                try
                {
                    using (var fs = File.OpenRead(item))
                    {
                        crts.Add(parser.ReadCertificate(fs));
                    }
                }
                catch (Exception)
                {
                    LogHelper.Log("Помилковый сертифікат! (" + item + ")");
                }
            }

            // Building the store from the freshly parsed list also drops certificates whose files
            // were deleted.
            this.X509Certs = Org.BouncyCastle.X509.Store.X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(crts));
        }

        public CertificateStorage()
        {
            LoadCertificateFromDir();
        }

        public void Add(X509Certificate Crt)
        {
            if (Crt == null)
            {
                return;
            }

            // A duplicate is found by comparing the SHA-1 of the certificate's encoding with the
            // SHA-1 of each file's raw bytes, so a file counts as the same only when it holds
            // exactly those encoded bytes.
            var sha1 = Crypto.CreateSha1().ComputeHash(Crt.GetEncoded());
            var files = Directory.GetFiles(DirUtils.PathToCertificates, "*.crt");
            foreach (var item in files)
            {
                try
                {
                    if (sha1.SequenceEqual(Crypto.CreateSha1().ComputeHash(File.ReadAllBytes(item))))
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log("[CertificateStorage][add]Equal Exception {0}", e.Message);
                }
            }

            try
            {
                // The file name is the hex SHA-1 appended directly to PathToCertificates, which
                // therefore has to end with a directory separator.
                File.WriteAllBytes(string.Format("{0}{1}.crt", DirUtils.PathToCertificates, sha1.ToHex()), Crt.GetEncoded());
                LoadCertificateFromDir();
            }
            catch (Exception e)
            {
                LogHelper.Log("[CertificateStorage][add]Save Exception {0}", e.Message);
            }
        }

        public IEnumerable<X509Certificate> GetMatches(object selector)
        {
            byte[] partSubjIdKey;
            // Compares the last bytes of the unsigned serial number with the requested bytes. For
            // example, serial 01 02 03 04 with key 03 04 skips two bytes and matches. Where is
            // lazy, so this runs only when the result is enumerated.
            Boolean Eq(X509Certificate crt)
            {
                var serArray = crt.SerialNumber.ToByteArrayUnsigned();
                var arr = serArray.Skip(serArray.Length - partSubjIdKey.Length);
                if (arr == null)
                    return false;
                return (arr.SequenceEqual(partSubjIdKey));
            }

            if ((partSubjIdKey = selector as byte[]) != null)
            {
                LogHelper.Log("GetMatches(partSubjIdKey =  {0})", partSubjIdKey.ToHex());
                return X509Certs?.GetMatches(null).OfType<X509Certificate>().Where(Eq);
            }

            IX509Selector isel;
            if ((isel = selector as IX509Selector) != null)
            {
                LogHelper.Log("GetMatches(IX509Selector)");
                return X509Certs?.GetMatches(isel).OfType<X509Certificate>();
            }

            if (selector == null)
            {
                LogHelper.Log("GetMatches(null)");
                return X509Certs?.GetMatches(null).OfType<X509Certificate>();
            }

            // Any other selector type yields null rather than an empty sequence.
            return null;
        }

        public void Remove(X509Certificate Crt)
        {
            if (Crt == null)
            {
                return;
            }

            // Every file whose content hash matches is deleted, and a failure on one file is
            // logged without stopping the loop.
            var sha1 = Crypto.CreateSha1().ComputeHash(Crt.GetEncoded());
            var files = Directory.GetFiles(DirUtils.PathToCertificates, "*.crt");
            foreach (var item in files)
            {
                try
                {
                    if (sha1.SequenceEqual(Crypto.CreateSha1().ComputeHash(File.ReadAllBytes(item))))
                    {
                        File.Delete(item);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log("[CertificateStorage]Remove Exception {0}", e.Message);
                }
            }

            // Reloads even when nothing was deleted.
            LoadCertificateFromDir();
        }
    }
}
