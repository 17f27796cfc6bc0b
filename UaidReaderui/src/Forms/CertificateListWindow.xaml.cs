/*
 * Manages a certificate storage in a dialog. Setting Storage also builds a CertificatesViewModel
 * over it as the DataContext, so Storage must be set before the add or remove buttons are used.
 * DoAdd parses the chosen file with BouncyCastle's X509CertificateParser, stores the certificate
 * and refreshes the list; any failure is logged and shown. DoRemove removes the selected entry.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Org.BouncyCastle.X509;
using UaidReader.ui.Abstraction;
using UaidReader.ui.ViewModels;

namespace UaidReader.ui.Forms
{
    /// <summary>
    /// Lists the trusted certificates of the storage, adds a .crt file, removes the selected one.
    /// </summary>
    public partial class CertificateListWindow : ChildWindow
    {
        private ICertificateStorage storage;
        private CertificatesViewModel model;

        public ICertificateStorage Storage
        {
            get { return storage; }
            set
            {
                storage = value;
                // Each assignment replaces the view model, so the list is rebuilt from the new
                // storage.
                DataContext = model = new CertificatesViewModel(value);
            }
        }

        public CertificateListWindow()
        {
            InitializeComponent();
        }

        private void DoAdd(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { DefaultExt = ".crt", Filter = "Сертифікати (.crt, .cer)|*.crt;*.cer|Усі файли|*.*" };
            if (dlg.ShowDialog(this) != true)
                return;
            try
            {
                using (var fs = File.OpenRead(dlg.FileName))
                {
                    var crt = new X509CertificateParser().ReadCertificate(fs);
                    // A file that holds no certificate gives null here, which is turned into an
                    // error message.
                    if (crt == null)
                        throw new Exception("Файл не містить сертифіката");
                    Storage.Add(crt);
                }
                // The list is refreshed only after a successful add.
                model.UpdateList();
            }
            catch (Exception ex)
            {
                LogHelper.Log("[CertificateListWindow]DoAdd Exception: " + ex.Message);
                Message.ShowErrorMessage("Помилка", ex.Message);
            }
        }

        private void DoRemove(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click does nothing.
            if (List.SelectedItem is CertificateModel selected)
            {
                Storage.Remove(selected.Certificate);
                model.UpdateList();
            }
        }
    }
}
