using System;
using UaidReader.license;
using UaidReader.ui.Forms;

namespace UaidReader.ui
{
    /// <summary>
    /// Name and version of the program and the end of its licence.
    /// </summary>
    public partial class AboutWindow : ChildWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            Version.Text = "Версія: " + typeof(AboutWindow).Assembly.GetName().Version;
            License.Text = LicenseManager.Verified ? "Ліцензія дійсна до: " + LicenseManager.DataEnd.ToString("dd.MM.yyyy") : "Ліцензію не активовано";
        }
    }
}
