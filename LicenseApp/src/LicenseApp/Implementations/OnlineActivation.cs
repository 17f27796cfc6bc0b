/*
 * Posts the encrypted request to the server's activate endpoint and parses the XML reply. Every
 * failure becomes an OnlineActivationException with a Resources message: no valid address, no
 * connection, an unreadable reply, a non-zero code, or a licence that fails the local check. A
 * licence is written through LicenseManager only after that check passes.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using LicenseApp.Abstractions;
using LicenseApp.Exceptions;
using LicenseApp.Models.Xml;
using LicenseApp.Properties;
using UaidReader.license;

namespace LicenseApp.Implementations
{
    /// <summary>
    /// Sends the encrypted request to the licence server (LicenseManager.ServerAddress + "activate").
    /// The server answers &lt;Response Code="0"&gt;&lt;License&gt;..&lt;/License&gt;&lt;/Response&gt;, or a refusal
    /// with another code; the licence is checked and saved. Failures are OnlineActivationException
    /// with the matching Resources message.
    /// </summary>
    public class OnlineActivation : IActivation
    {
        public async Task ActivateAsync(Request request)
        {
            // A relative or malformed address is rejected before any request is sent.
            if (!Uri.TryCreate(LicenseManager.ServerAddress, UriKind.Absolute, out Uri server))
            {
                throw new OnlineActivationException(Resources.ServerNotConfig);
            }
            string text;
            try
            {
                // The Uri constructor resolves relative to the base: a base ending in /api/ gives
                // /api/activate, while one ending in /api gives /activate.
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.PostAsync(new Uri(server, "activate"), new ByteArrayContent(request.Encrypt())))
                {
                    // The body is read whatever the HTTP status, so an error page reaches the XML
                    // parse below and is reported as ServerNotResponse.
                    text = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                throw new OnlineActivationException(Resources.ServerNotAvailableMessage);
            }
            XElement answer;
            int code;
            try
            {
                answer = XElement.Parse(text);
                // A missing Code attribute makes this conversion throw, so it is also reported as
                // ServerNotResponse.
                code = (int)answer.Attribute("Code");
            }
            catch (Exception)
            {
                throw new OnlineActivationException(Resources.ServerNotResponse);
            }
            if (code != 0)
            {
                // For code 3 this looks up ServerNotResponse_3; without that resource, GetString
                // returns null and the generic text is formatted with 3.
                throw new OnlineActivationException(Resources.ResourceManager.GetString("ServerNotResponse_" + code, Resources.Culture) ?? string.Format(Resources.ServerNotResponseErrorCode, code));
            }
            // ToString keeps the License element itself, the XML form CheckLicenseKey parses; a
            // missing element gives null, which fails the check.
            string licence = answer.Element("License")?.ToString();
            if (!LicenseManager.Instance.CheckLicenseKey(licence, null))
            {
                throw new OnlineActivationException(Resources.ServerNotCertificate);
            }
            LicenseManager.Instance.SaveLicenseKey(Encoding.UTF8.GetBytes(licence));
        }
    }
}
