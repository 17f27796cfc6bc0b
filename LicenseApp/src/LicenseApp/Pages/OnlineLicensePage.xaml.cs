/*
 * Code-behind that only loads this user control's XAML on construction.
 */
using System.Windows.Controls;

namespace LicenseApp.Pages
{
	public partial class OnlineLicensePage : UserControl
	{
		public OnlineLicensePage()
		{
			InitializeComponent();
		}
	}
}
