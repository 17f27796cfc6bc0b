/*
 * Licence type choice page. The Online and Offline commands record the user's choice and ask
 * NextCommand to re-evaluate whether it can run, which enables Next. OnNext opens
 * OnlineLicenseViewModel with an OnlineActivation, or OfflineLicenseViewModel with an
 * OfflineActivation. The online route first checks that a network is available and shows
 * NetworkNotAvailableMessage if not. IsLoading covers the whole step.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Input;
using LicenseApp.Common;
using LicenseApp.Implementations;
using LicenseApp.Pages;
using LicenseApp.Properties;
using UaidReader;

namespace LicenseApp.ViewModels
{
    [PageType(typeof(TypeLicensePage))]
    internal class TypeLicenseViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null until one of the two commands runs, and NextCommand is disabled while it is
        /// null.
        /// </summary>
        private LicenseType? licenseType = null;

        public ICommand OnlineCommand { get; protected set; }

        public ICommand OfflineCommand { get; protected set; }

        public TypeLicenseViewModel(NavigationManager navigationManager)
            : base(navigationManager)
        {
            // Replaces the NextCommand created by the base class with one that has a can-execute
            // check.
            NextCommand = new Command(OnNext, OnNextCanExecute);
            OnlineCommand = new Command(OnOnline);
            OfflineCommand = new Command(OnOffline);
        }

        protected override async void OnNext()
        {
            base.IsLoading = true;
            // The await returns to the dispatcher for 50 ms, so the IsLoading change is processed
            // before the work below starts.
            await Task.Delay(50);
            // The choice is read and navigation is started on a thread-pool thread, and IsLoading
            // is cleared only after that work finishes.
            await Task.Run(async delegate
            {
                if (licenseType.HasValue)
                {
                    if (licenseType == LicenseType.Online)
                    {
                        if (!NetworkInterface.GetIsNetworkAvailable())
                        {
                            Message.ShowError(Resources.NetworkNotAvailableMessage);
                        }
                        else
                        {
                            await navigationManager.NextAsync(typeof(OnlineLicenseViewModel), new OnlineActivation());
                        }
                    }
                    else if (licenseType == LicenseType.Offline)
                    {
                        await navigationManager.NextAsync(typeof(OfflineLicenseViewModel), new OfflineActivation());
                    }
                }
            });
            base.IsLoading = false;
        }

        private bool OnNextCanExecute()
        {
            return licenseType.HasValue;
        }

        private void OnOnline()
        {
            licenseType = LicenseType.Online;
            // Without this call, bound buttons would keep the old enabled state and Next would
            // stay disabled.
            NextCommand.OnChangeCanExecute();
        }

        private void OnOffline()
        {
            licenseType = LicenseType.Offline;
            NextCommand.OnChangeCanExecute();
        }
    }
}
