using System.Windows;
using UaidReader.ui.Forms;

namespace UaidReader.ui
{
    /// <summary>
    /// Asks for the current PIN1, the new PIN1 (4 digits, twice) and, optionally, a new PUK;
    /// DialogResult is true when they are given.
    /// </summary>
    public partial class ChangePinWindow : ChildWindow
    {
        public string OldPinText => OldPin.Text;
        public string NewPinText => NewPin.Text;
        public string NewPukText => NewPuk.Text;

        public ChangePinWindow()
        {
            InitializeComponent();
        }

        private void DoOk(object sender, RoutedEventArgs e)
        {
            if (OldPinText.Length != 4 || NewPinText.Length != 4)
            {
                Message.ShowErrorMessage("Помилка вводу", "PIN1 має містити 4 цифри");
                return;
            }
            if (NewPinText != NewPinRepeat.Text)
            {
                Message.ShowErrorMessage("Помилка вводу", "Нові PIN1 не збігаються");
                return;
            }
            DialogResult = true;
        }
    }
}
