using System.Windows.Controls;


namespace UaidReader.ui.Views
{
    /// <summary>
    /// Shows the steps of reading a document
    /// </summary>
    public partial class ReadingStepsView : Page
    {
        /// <summary>
        /// Holds the list of reading steps declared in XAML.
        /// </summary>
        public ReadingStepsView()
        {
            InitializeComponent();
        }
    }
}
