using UaidReader.ui.Forms;
using UaidReader.ui.utils;
using System.Windows;

namespace UaidReader.ui
{
    /// <summary>
    /// Окно для просмотра сведений о подписи
    /// </summary>
    public partial class SignInfoWindow : ChildWindow
    {
        /// <summary>
        /// Стандартный конструктор окна просмотра сведений о подписи
        /// </summary>
        public SignInfoWindow() : base(System.Windows.Application.Current.MainWindow)
        {
            // Loads the content declared in SignInfoWindow.xaml; without this call the dialog
            // opens with nothing shown.
            InitializeComponent();
        }
    }
}
