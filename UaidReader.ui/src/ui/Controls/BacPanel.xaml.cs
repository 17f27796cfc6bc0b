/*
 * Reads a document number, birth date and expiry date from three text boxes. The main button
 * checks them and raises BtClick with a BacKeyMaterial built from them. The camera button only
 * raises BtCameraClick with the panel itself, so a handler can fill the fields through the setters
 * or Restore. Restore copies a BacKeyMaterial back into the boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UaidReader.Implementation;
using UaidReader.ui.Abstraction;

namespace UaidReader.ui.Controls
{
    /// <summary>
    /// Interaction logic for BacPanel.xaml
    /// </summary>
    public partial class BacPanel : UserControl, IPasswordPannel
    {
        public BacPanel()
        {
            InitializeComponent();
        }        

        #region Properties
        /// <summary>
        /// Each property reads or writes its text box directly, so a getter returns the raw,
        /// untrimmed text and a setter changes what the user sees.
        /// </summary>
        public string Number
        {
            get { return this.tbNumber.Text; }
            set { this.tbNumber.Text = value; }
        }

        public string BirthDate
        {
            get { return this.tbDateBirth.Text; }
            set { this.tbDateBirth.Text = value; }
        }

        public string ExpiryDate
        {
            get { return this.tbDateExpiry.Text; }
            set { this.tbDateExpiry.Text = value; }
        }
        #endregion

        #region Events
        public event EventHandler<KeyMaterial> BtClick;
        #endregion
              

        #region DoEvents
        /// <summary>
        /// The first failing check shows one error and returns without raising BtClick: blank
        /// fields first, then exact lengths of 10, 7 and 7. Length counts every character, spaces
        /// included, so a 9-character number stops at the number length check.
        /// </summary>
        private void DoButtonClick(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(this.Number))
            {                
                Message.ShowErrorMessage("Помилка вводу", "Номер документу не може бути нульовий");
                return;
            }

            if (String.IsNullOrWhiteSpace(this.BirthDate))
            {
                Message.ShowErrorMessage("Помилка вводу", "Дата народження не може бути нульовою");
                return;
            }
            
            if (String.IsNullOrWhiteSpace(this.ExpiryDate))
            {
                Message.ShowErrorMessage("Помилка вводу", "Дата кінця строку діі не може бути нульовою");
                return;
            }
            
            if (this.Number.Length != 10)
            {
                Message.ShowErrorMessage("Помилка вводу", "Невірна кількість символів в номері документу");
                return;
            }

            if (this.BirthDate.Length != 7)
            {
                Message.ShowErrorMessage("Помилка вводу", "Невірна кількість символів в даті народження");
                return;
            }

            if (this.ExpiryDate.Length != 7)
            {
                Message.ShowErrorMessage("Помилка вводу", "Невірна кількість символів в даті кінця строку діі");
                return;
            }

            BtClick?.Invoke(this, new BacKeyMaterial(this.Number, this.BirthDate, this.ExpiryDate));
        }

        public event EventHandler<IPasswordPannel> BtCameraClick;

        private void DoBtCameraClick(object sender, RoutedEventArgs e)
        {
            // The panel passes itself as the event argument, letting the handler write into
            // Number, BirthDate and ExpiryDate.
            BtCameraClick?.Invoke(this, this);
        }
        #endregion

        public void Restore(KeyMaterial key)
        {
            // Key material of any other type is ignored and the fields keep their current text.
            if(key is BacKeyMaterial bacKey)
            {
                Number = bacKey.Number.ToString();
                BirthDate = bacKey.BirthDate.ToString();
                ExpiryDate = bacKey.ExpiryDate.ToString();
            }
        }
    }
}
