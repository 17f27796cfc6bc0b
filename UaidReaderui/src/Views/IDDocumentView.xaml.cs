namespace UaidReader.ui.Views
{
    /// <summary>
    /// Page of a document IDDocument (ID).
    /// </summary>
    public partial class IDDocumentView : DocView
    {
        public IDDocumentView()
        {
            InitializeComponent();
        }
    }
}
