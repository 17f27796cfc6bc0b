namespace UaidReader.ui.Views
{
    /// <summary>
    /// Page of a document TTDocument (TT).
    /// </summary>
    public partial class TDocumentView : DocView
    {
        public TDocumentView()
        {
            InitializeComponent();
        }
    }
}
