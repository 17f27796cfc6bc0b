using System;
using System.Text;
using System.Windows;
using UaidReader.Desktop.Messaging;

namespace UaidReader.ui
{
	/// <summary>
	/// Start of the reader program: the main window is created first, then AppDesktop fills it.
	/// Without a licence AppDesktop.OnStartup throws; the message is shown and the program ends,
	/// and AppDesktop's exit handler starts LicenseApp.
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			// The CSV export writes Windows-1251.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			Message.Provider = new MessageContext();

			MainWindow = new MainWindow();
			try
			{
				new AppDesktop().OnStartup(this);
				MainWindow.Show();
			}
			catch (Exception ex)
			{
				LogHelper.Log("[App][OnStartup]Exception: " + ex.Message);
				Message.ShowErrorMessage("Помилка", ex.Message);
				Shutdown();
			}
		}
	}
}
