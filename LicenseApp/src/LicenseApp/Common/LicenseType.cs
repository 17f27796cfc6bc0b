/*
 * Chooses between activating over the network and activating offline by file.
 */
namespace LicenseApp.Common
{
    public enum LicenseType
    {
        Online,
        Offline
    }
}
