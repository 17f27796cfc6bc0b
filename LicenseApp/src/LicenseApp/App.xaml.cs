using System.Windows;
using UaidReader;
using UaidReader.Desktop.Messaging;

namespace LicenseApp
{
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			// The view models report through UaidReader.Message, which shows nothing without a provider.
			Message.Provider = new MessageContext();
			base.OnStartup(e);
		}
	}
}
