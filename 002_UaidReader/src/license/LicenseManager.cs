// Placeholder written by the wpf helper so that 002 and its callers build; the license helper
// replaces this file (branch license). It reports "not licensed" everywhere.
using System;
using System.Threading.Tasks;
using Org.BouncyCastle.X509;

namespace UaidReader.license
{
    public class LicenseManager
    {
        public static LicenseManager Instance { get; } = new LicenseManager();

        public static bool Verified => false;

        public static DateTime DataEnd => DateTime.MinValue;

        public static Task<bool> CheckOnllineLicense() => Task.FromResult(false);

        public string GetLicenseKey() => string.Empty;

        public string GetRegKey() => string.Empty;

        public void SetRegKey(string key) { }

        public bool CheckLicenseKey(string licence, X509Certificate certificate) => false;

        public void SaveLicenseKey(byte[] licence) { }
    }
}
