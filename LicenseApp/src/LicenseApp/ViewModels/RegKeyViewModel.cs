/*
 * Registration key page. The key is edited as four separate text fields. The constructor fills
 * them from the stored key when it splits into exactly four parts on '-'. OnNext accepts the input
 * only when every part is non-blank and exactly four characters long. It then stores the parts
 * joined with dashes and moves on to TypeLicenseViewModel.
 */
using System;
using LicenseApp.Common;
using LicenseApp.Pages;
using LicenseApp.Properties;
using UaidReader;
using UaidReader.license;

namespace LicenseApp.ViewModels
{
    [PageType(typeof(RegKeyPage))]
    internal class RegKeyViewModel : BaseViewModel
    {
        private string registerKey1;

        private string registerKey2;

        private string registerKey3;

        private string registerKey4;

        public string RegisterKey1
        {
            get
            {
                return registerKey1;
            }
            set
            {
                this.SetProperty(ref registerKey1, value, "RegisterKey1");
            }
        }

        public string RegisterKey2
        {
            get
            {
                return registerKey2;
            }
            set
            {
                this.SetProperty(ref registerKey2, value, "RegisterKey2");
            }
        }

        public string RegisterKey3
        {
            get
            {
                return registerKey3;
            }
            set
            {
                this.SetProperty(ref registerKey3, value, "RegisterKey3");
            }
        }

        public string RegisterKey4
        {
            get
            {
                return registerKey4;
            }
            set
            {
                this.SetProperty(ref registerKey4, value, "RegisterKey4");
            }
        }

        public RegKeyViewModel(NavigationManager navigationManager)
            : base(navigationManager)
        {
            // For example, "ABCD-EFGH-IJKL-MNOP" fills all four fields. "ABCD-EFGH" splits into
            // two parts, so every field is left null.
            string[] array = LicenseManager.Instance.GetRegKey().Split(new char[1]
            {
                '-'
            });
            if (array != null && array.Length == 4)
            {
                RegisterKey1 = array[0];
                RegisterKey2 = array[1];
                RegisterKey3 = array[2];
                RegisterKey4 = array[3];
            }
        }

        protected override async void OnNext()
        {
            // Blank or whitespace-only parts fail here. For example, "    " is rejected even
            // though it has four characters.
            if (string.IsNullOrWhiteSpace(registerKey1) || string.IsNullOrWhiteSpace(registerKey2) || string.IsNullOrWhiteSpace(registerKey3) || string.IsNullOrWhiteSpace(registerKey4))
            {
                Message.ShowMessage(Resources.RegisterKeyIsEmptyMessage);
            }
            else if (registerKey1.Length != 4 || registerKey2.Length != 4 || registerKey3.Length != 4 || registerKey4.Length != 4)
            {
                Message.ShowMessage(Resources.RegisterKeyIsEmptyMessage);
            }
            else
            {
                // Joining with '-' gives the same format that the constructor splits, so a saved
                // key fills the fields again next time.
                LicenseManager.Instance.SetRegKey(registerKey1 + "-" + registerKey2 + "-" + registerKey3 + "-" + registerKey4);
                await navigationManager.NextAsync(typeof(TypeLicenseViewModel));
            }
        }
    }
}
