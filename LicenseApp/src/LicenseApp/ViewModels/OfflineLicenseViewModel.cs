/*
 * Offline activation page. On creation it starts building a Request from the stored licence and
 * registration keys on a background thread. OnNext waits for that request, encrypts it and lets
 * the user save it as a .key file, then moves on to FinishOfflineLicenseViewModel to load the
 * reply. OnActivate is a direct route: the user picks an XML licence file, which is read as UTF-8
 * text, checked with LicenseManager, saved and followed by shutdown. OnCertificate copies a chosen
 * .crt file to the ca_license.crt path given by DirUtils. IsLoading is raised around the
 * certificate copy and the save.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using LicenseApp.Abstractions;
using LicenseApp.Common;
using LicenseApp.Models.Xml;
using LicenseApp.Pages;
using LicenseApp.Properties;
using Microsoft.Win32;
using UaidReader;
using UaidReader.license;

namespace LicenseApp.ViewModels
{
    [PageType(typeof(OfflineLicensePage))]
    internal class OfflineLicenseViewModel : BaseViewModel
    {
        private IActivation activation;

        /// <summary>
        /// Started once per page instance. Later awaits reuse the same result instead of rebuilding
        /// the request.
        /// </summary>
        private Task<Request> request;

        public Command ActivateCommand { get; protected set; }

        public Command CertificateCommand { get; protected set; }

        public OfflineLicenseViewModel(NavigationManager navigationManager, IActivation activation)
            : base(navigationManager)
        {
            if (activation == null)
            {
                throw new ArgumentNullException("activation");
            }
            this.activation = activation;
            ActivateCommand = new Command(OnActivate);
            CertificateCommand = new Command(OnCertificate);
            // The request is built in the background as soon as the page is created, so OnNext
            // only awaits it. Any exception from GetLicenseKey or GetRegKey surfaces at that
            // await, where OnNext shows the error.
            request = Task.Run(delegate
            {
                return new Request
                {
                    LicenseKey = LicenseManager.Instance.GetLicenseKey(),
                    RegisterKey = LicenseManager.Instance.GetRegKey()
                };
            });
        }

        protected virtual async void OnActivate()
        {
            string licenseFilePath = string.Empty;
            try
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = Resources.Activate;
                openFileDialog.DefaultExt = "*.xml";
                openFileDialog.Filter = "License files (*.xml)|*.xml|All files (*.*)|*.*";
                openFileDialog.InitialDirectory = folderPath;
                OpenFileDialog openFileDialog2 = openFileDialog;
                // Cancelling the dialog ends the action quietly, with no message.
                if (openFileDialog2.ShowDialog().GetValueOrDefault())
                {
                    licenseFilePath = openFileDialog2.FileName;
                }
                else
                {
                    return;
                }
            }
            catch
            {
                // The catch does not return. The path is then still empty, so the check below also
                // shows LicenseFilePathIsNull.
                Message.ShowError(Resources.ActivationFailedMessage);
            }
            if (string.IsNullOrWhiteSpace(licenseFilePath))
            {
                Message.ShowError(Resources.LicenseFilePathIsNull);
                return;
            }
            string licenseKey = string.Empty;
            try
            {
                using (Stream stream = File.OpenRead(licenseFilePath))
                {
                    byte[] array = new byte[stream.Length];
                    await stream.ReadAsync(array, 0, array.Length);
                    // This file is treated as text, unlike FinishOfflineLicenseViewModel, which
                    // hex-encodes raw bytes. The same UTF-8 text is encoded back to bytes for
                    // saving.
                    licenseKey = Encoding.UTF8.GetString(array);
                }
            }
            catch (Exception)
            {
                Message.ShowError(Resources.ActivationFailedMessage);
                return;
            }
            if (LicenseManager.Instance.CheckLicenseKey(licenseKey, null))
            {
                try
                {
                    LicenseManager.Instance.SaveLicenseKey(Encoding.UTF8.GetBytes(licenseKey));
                    Message.ShowMessage(Resources.ActivationSuccessMessage);
                    // Shutdown runs only after a successful save. If the save throws, the error is
                    // shown and the application stays open.
                    Application.Current.Shutdown();
                }
                catch
                {
                    Message.ShowError(Resources.ActivationFailedMessage);
                }
            }
            else
            {
                Message.ShowError(Resources.ActivationFailedMessage);
            }
        }

        protected virtual void OnCertificate()
        {
            // The flag stays set while the dialog is open. The catch does not return, so IsLoading
            // is reset to false on both paths.
            base.IsLoading = true;
            try
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = Resources.ButtonLoadCertificate;
                openFileDialog.DefaultExt = "*.crt";
                openFileDialog.Filter = "Certificate files (*.crt)|*.crt|All files (*.*)|*.*";
                openFileDialog.InitialDirectory = folderPath;
                OpenFileDialog openFileDialog2 = openFileDialog;
                if (openFileDialog2.ShowDialog().GetValueOrDefault())
                {
                    // Any existing ca_license.crt at this location is replaced by a copy of the
                    // chosen file.
                    string text = DirUtils.PathToFile("ca_license.crt");
                    if (File.Exists(text))
                    {
                        File.Delete(text);
                    }
                    File.Copy(openFileDialog2.FileName, text, true);
                }
            }
            catch
            {
                MessageBox.Show(Resources.ActivationFailedMessage, Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            IsLoading = false;
        }

        protected override async void OnNext()
        {
            base.IsLoading = true;
            try
            {
                // Awaiting rethrows any exception raised while the request was being built; the
                // catch below shows it.
                Request result = await request;
                if (!request.IsCompleted)
                {
                    base.IsLoading = false;
                    return;
                }
                // The encrypted request bytes are written to the file exactly as returned, with no
                // further encoding.
                byte[] data = result.Encrypt();
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = Resources.ButtonSaveLicense;
                saveFileDialog.FileName = "license";
                saveFileDialog.DefaultExt = "*.key";
                saveFileDialog.Filter = "License files (*.key)|*.key|All files (*.*)|*.*";
                saveFileDialog.InitialDirectory = folderPath;
                SaveFileDialog saveFileDialog2 = saveFileDialog;
                // If the save dialog is cancelled, nothing is written, the page does not change,
                // and IsLoading is cleared below.
                if (saveFileDialog2.ShowDialog().GetValueOrDefault())
                {
                    using (FileStream file = File.Create(saveFileDialog2.FileName))
                    {
                        await file.WriteAsync(data, 0, data.Length);
                        await file.FlushAsync();
                    }
                    // The request is out: the licence file it brings back is loaded on the next page.
                    await navigationManager.NextAsync(typeof(FinishOfflineLicenseViewModel));
                }
            }
            catch
            {
                MessageBox.Show(Resources.ActivationFailedMessage, Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            base.IsLoading = false;
        }
    }
}
