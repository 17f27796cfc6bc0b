namespace UaidReader.ui.Views
{
    /// <summary>
    /// Page of a document TPDocument (TP).
    /// </summary>
    public partial class PDocumentView : DocView
    {
        public PDocumentView()
        {
            InitializeComponent();
        }
    }
}
