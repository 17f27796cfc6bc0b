/*
 * Final step of the offline path. The user picks a returned licence file (by default *.data).
 * OnNext reads its bytes, turns them into a hex string, and checks that string with
 * LicenseManager. On success it saves the bytes converted back from hex, shows a message and shuts
 * the application down. Each failure shows ActivationFailedMessage, and the user stays on the page
 * to try again.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using LicenseApp.Common;
using LicenseApp.Pages;
using LicenseApp.Properties;
using Microsoft.Win32;
using UaidReader;
using UaidReader.Core.Extentions;
using UaidReader.Extensions;
using UaidReader.license;

namespace LicenseApp.ViewModels
{
    [PageType(typeof(FinishOfflineLicensePage))]
    internal class FinishOfflineLicenseViewModel : BaseViewModel
    {
        private string licenseFilePath;

        public string LicenseFilePath
        {
            get
            {
                return licenseFilePath;
            }
            set
            {
                this.SetProperty(ref licenseFilePath, value, "LicenseFilePath");
            }
        }

        public ICommand SelectLicenseFileCommand { get; private set; }

        public FinishOfflineLicenseViewModel(NavigationManager navigationManager)
            : base(navigationManager)
        {
            SelectLicenseFileCommand = new Command(OnSelectLicense);
        }

        protected override async void OnNext()
        {
            // No file chosen yet: the user is told so and nothing is read.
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
                    // The buffer is sized to the whole file, because the licence is checked as one
                    // hex string.
                    byte[] array = new byte[stream.Length];
                    await stream.ReadAsync(array, 0, array.Length);
                    licenseKey = array.ToHex();
                }
            }
            catch (Exception)
            {
                Message.ShowError(Resources.ActivationFailedMessage);
                return;
            }
            // The hex form is what gets checked; ToByteArray turns it back into bytes before
            // saving.
            if (LicenseManager.Instance.CheckLicenseKey(licenseKey, null))
            {
                try
                {
                    LicenseManager.Instance.SaveLicenseKey(licenseKey.ToByteArray());
                    Message.ShowMessage(Resources.ActivationSuccessMessage);
                    // Ends the application once the licence is stored; a failed save leaves it
                    // open with an error instead.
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

        private void OnSelectLicense()
        {
            // The dialog opens in the user's Documents folder. LicenseFilePath changes only when
            // the dialog returns true, so cancelling keeps any earlier choice.
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".data";
            openFileDialog.Filter = "License files|*.data|All files|*.*";
            openFileDialog.InitialDirectory = folderPath;
            OpenFileDialog openFileDialog2 = openFileDialog;
            if (openFileDialog2.ShowDialog().GetValueOrDefault())
            {
                LicenseFilePath = openFileDialog2.FileName;
            }
        }
    }
}
