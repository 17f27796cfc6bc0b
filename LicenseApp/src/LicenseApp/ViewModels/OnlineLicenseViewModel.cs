/*
 * Online activation page. On creation it starts building a Request from LicenseManager's licence
 * and registration keys on a background thread. OnNext waits for that request and hands it to the
 * injected IActivation through ActivateAsync. On success it shows a message and shuts the
 * application down. An OnlineActivationException shows its own message; any other failure shows
 * the generic ActivationFailedMessage, and IsLoading is then cleared.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using LicenseApp.Abstractions;
using LicenseApp.Common;
using LicenseApp.Exceptions;
using LicenseApp.Models.Xml;
using LicenseApp.Pages;
using LicenseApp.Properties;
using UaidReader;
using UaidReader.license;

namespace LicenseApp.ViewModels
{
    [PageType(typeof(OnlineLicensePage))]
    internal class OnlineLicenseViewModel : BaseViewModel
    {
        private IActivation activation;

        private Task<Request> request;

        public OnlineLicenseViewModel(NavigationManager navigationManager, IActivation activation)
            : base(navigationManager)
        {
            // Activation is required, because OnNext sends the request through it.
            this.activation = activation ?? throw new ArgumentNullException("activation");
            request = Task.Run(delegate
            {
                return new Request
                {
                    LicenseKey = LicenseManager.Instance.GetLicenseKey(),
                    RegisterKey = LicenseManager.Instance.GetRegKey()
                };
            });
        }

        protected override async void OnNext()
        {
            base.IsLoading = true;
            try
            {
                Request result = await request;
                if (!request.IsCompleted)
                {
                    base.IsLoading = false;
                    return;
                }
                // Any exception thrown while the request was built, or during activation, is
                // caught below. The more specific OnlineActivationException catch is tried first.
                await activation.ActivateAsync(result);
                Message.ShowMessage(Resources.ActivationSuccessMessage);
                Application.Current.Shutdown();
            }
            catch (OnlineActivationException ex)
            {
                Message.ShowError(ex.Message);
            }
            catch
            {
                Message.ShowError(Resources.ActivationFailedMessage);
            }
            base.IsLoading = false;
        }
    }
}
