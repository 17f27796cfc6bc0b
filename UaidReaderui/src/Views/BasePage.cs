/*
 * Base WPF page whose Menu lives in a dependency property and whose CreateMenu adds PIN change,
 * certificate list and about entries; derived pages can override it to change the menu.
 */
using System.Windows.Controls;
using UaidReader.ui.Common;
using UaidReader.ui.Controls;

namespace UaidReader.ui.Views
{
	public class BasePage : Page
	{
		public MenuItems Menu
		{
			get { return (MenuItems)GetValue(DependencyMenu.MenuProperty); }
			set { SetValue(DependencyMenu.MenuProperty, value); }
		}

		void OnAbout(object sender, System.Windows.RoutedEventArgs e)
		{
			AppDesktop.AppInvoke(() =>
			{
				var w = new AboutWindow();
				w.ShowDialog();
			});
		}

		void OnCertificates(object sender, System.Windows.RoutedEventArgs e)
		{
			AppDesktop.AppInvoke(() =>
			{
				var w = new Forms.CertificateListWindow();
				w.Storage = AppDesktop.Current.CrtStorage;
				w.ShowDialog();
			});
		}

		/// <summary>
		/// Both dialogs open modally through the dispatcher, and the certificate list uses the
		/// shared CrtStorage of AppDesktop.Current.
		/// </summary>
		protected virtual void CreateMenu(MenuItems menu)
		{
			menu.Add(new MenuButton("Змінити PIN1", (s, e) =>
			{
				AppDesktop.Current.ChangePinWindowShow();
			}));
			menu.Add(new MenuButton("Сертифікати", OnCertificates));
			menu.Add(new MenuButton("Про програму", OnAbout));
		}
	}
}
