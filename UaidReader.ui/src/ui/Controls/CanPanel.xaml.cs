/*
 * Takes a six-digit CAN from one text box, checks it and raises BtClick with a PaceKeyMaterial of
 * access type PaceCan. Restore copies the password of any PaceKeyMaterial back into the box and
 * ignores other key types.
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
    /// Interaction logic for CanPanel.xaml
    /// </summary>
    public partial class CanPanel : UserControl, IPasswordPannel
    {
        #region .CTR
        public CanPanel()
        {
            try
            {
                // The empty catch swallows the exception FindResource throws for a missing
                // resource, so the panel then keeps its default style.
                Style = FindResource("PasswordPanelStyle") as Style;
            }
            catch { }

            InitializeComponent();
        }
        #endregion

        #region Properties
        public string Password
        {
            get { return this.CanText.Text; }
            set { this.CanText.Text = value; }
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
                Message.ShowErrorMessage("Помилка вводу", "CAN не може бути нульовий");
                return;
            }

            // Checks stop at the first failure: blank, then any non-digit, then length. For
            // example "12a456" stops at the digit check and "12345" stops at the length check.
            if (Password.Where(p => !Char.IsDigit(p)).Count() > 0)
            {
                Message.ShowErrorMessage("Помилка вводу", "Введено невірний CAN");
                return;
            }

            if (this.Password.Length != 6)
            {
                Message.ShowErrorMessage("Помилка вводу", "Невірна кількість символів в CAN");
                return;
            }

            BtClick?.Invoke(this, new PaceKeyMaterial(this.Password, AccessType.PaceCan));
        }
        #endregion

        public void Restore(KeyMaterial key)
        {
            if(key is PaceKeyMaterial paceKey)
            {
                Password = paceKey.Password;
            }
        }
    }
}
