using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UaidReader.Abstraction;
using UaidReader.Common;
using UaidReader.ui.Controls;
using UaidReader.ui.SCard;


namespace UaidReader.ui.Views
{
    /// <summary>
    /// Lists the card reader device present in the system
    /// </summary>
    public partial class ReadersView : Page
    {
        public ICommand SelectedDeviceCommand { get; set; }
        
        /// <summary>
        /// The callback is stored for the view to report the device the user selects.
        /// </summary>
        public ReadersView(ICommand callback)
        {
            InitializeComponent();
            SelectedDeviceCommand = callback;            
        }
    }
}
