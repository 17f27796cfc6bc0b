/*
 * Presents the certificates of a certificate storage as a bindable collection of CertificateModel
 * items. The collection is filled at construction and rebuilt on each UpdateList call.
 */
using System.Collections.ObjectModel;
using Org.BouncyCastle.X509;
using UaidReader.Common;
using UaidReader.ui.Abstraction;

namespace UaidReader.ui.ViewModels
{
    public class CertificatesViewModel : BindableBase
    {
        private readonly ICertificateStorage CrtStorage;

        public ObservableCollection<CertificateModel> Certificates { get; set; }

        public void UpdateList()
        {
            // Clearing and then refilling mirrors the storage's current contents; a null entry
            // makes CertificateModel throw partway through.
            this.Certificates.Clear();

            foreach (X509Certificate crt in this.CrtStorage.Certificates)
            {
                this.Certificates.Add(new CertificateModel(crt));
            }
        }
        public CertificatesViewModel(ICertificateStorage CrtStorage)
        {
            this.CrtStorage = CrtStorage;
            // The collection must exist before UpdateList runs, because UpdateList clears it.
            this.Certificates = new ObservableCollection<CertificateModel>();
            this.UpdateList();
        }
    }
}
