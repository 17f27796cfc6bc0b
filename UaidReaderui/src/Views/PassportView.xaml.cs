namespace UaidReader.ui.Views
{
    /// <summary>
    /// Page of a document Passport (P).
    /// </summary>
    public partial class PassportView : DocView
    {
        public PassportView()
        {
            InitializeComponent();
        }
    }
}
