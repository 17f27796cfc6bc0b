namespace UaidReader.ui.Views
{
    /// <summary>
    /// Page of a document ACDocument (AC).
    /// </summary>
    public partial class ACDocumentView : DocView
    {
        public ACDocumentView()
        {
            InitializeComponent();
        }
    }
}
