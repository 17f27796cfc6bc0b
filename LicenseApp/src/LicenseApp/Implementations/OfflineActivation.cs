using System.Threading.Tasks;
using LicenseApp.Abstractions;
using LicenseApp.Models.Xml;

namespace LicenseApp.Implementations
{
    /// <summary>
    /// Offline activation sends nothing: the offline page writes the encrypted request file and
    /// later loads the licence file.
    /// </summary>
    public class OfflineActivation : IActivation
    {
        public Task ActivateAsync(Request request)
        {
            return Task.CompletedTask;
        }
    }
}
