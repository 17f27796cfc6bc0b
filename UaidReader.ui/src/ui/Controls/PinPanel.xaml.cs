/*
 * Takes a four-digit PIN1 from one text box, checks it and raises BtClick with a PaceKeyMaterial
 * of access type PacePin1. The password has no setter and Restore does nothing, so a PIN is never
 * filled back into the panel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UaidReader.Common;
using UaidReader.Implementation;
using UaidReader.ui.Abstraction;

namespace UaidReader.ui.Controls
{
    /// <summary>
    /// Interaction logic for PinPanel.xaml
    /// </summary>
    public partial class PinPanel : UserControl, IPasswordPannel
    {
        #region .CTR
        public PinPanel()
        {
            try
            {
                // A missing style resource is tolerated: the empty catch swallows the exception
                // FindResource throws and leaves the default style.
                Style = FindResource("PasswordPanelStyle") as Style;
            }
            catch { }

            InitializeComponent();
        }
        #endregion

        #region Properties
        public string Password
        {
            get { return this.PinCode.Text; }
        }
        #endregion

        #region Events
        public event EventHandler<KeyMaterial> BtClick;
        #endregion
              
        #region DoEvents
        private void DoButtonClick(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(this.Password))
            {                
                Message.ShowErrorMessage("Помилка вводу", "PIN1 не може бути нульовий");
                return;
            }

            // Checks stop at the first failure: blank, then non-digit, then exactly 4 characters.
            // For example "12345" passes the digit check but fails on length.
            if (Password.Where(p => !Char.IsDigit(p)).Count() > 0)
            {
                Message.ShowErrorMessage("Помилка вводу", "В PIN1 повинні бути тільки цифри!");
                return;
            }

            if (this.Password.Length != 4)
            {
                Message.ShowErrorMessage("Помилка вводу", "Невірна кількість символів в PIN1");
                return;
            }

            BtClick?.Invoke(this, new PaceKeyMaterial(this.Password, AccessType.PacePin1));
        }
        #endregion

        public void Restore(KeyMaterial key)
        {
        }
    }
}
