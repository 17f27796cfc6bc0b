using System.Windows.Controls;

namespace UaidReader.ui.Controls
{
    /// <summary>
    /// Interaction logic for SignInfoPannel.xaml
    /// </summary>
    public partial class SignInfoPannel : UserControl
    {
        /// <summary>
        /// Only loads its markup and has no logic of its own.
        /// </summary>
        public SignInfoPannel()
        {
            InitializeComponent();
        }
    }
}
