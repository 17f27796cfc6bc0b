/*
 * Activates a licence from a Request, either online or offline.
 */
using System.Threading.Tasks;
using LicenseApp.Models.Xml;

namespace LicenseApp.Abstractions
{
    public interface IActivation
    {
        Task ActivateAsync(Request request);
    }
}
