using System.Windows;

namespace UaidReader.ui
{
	/// <summary>
	/// The program's window: it shows the page AppDesktop sets as its Content.
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
