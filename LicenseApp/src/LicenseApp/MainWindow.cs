/*
 * Builds the main window, setting DependencyShadow.IsBlackoutProperty to false before the XAML
 * loads, and binds a new MainViewModel as its data context.
 */
using System.Windows;
using LicenseApp.ViewModels;
using UaidReader.ui.Common;

namespace LicenseApp
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			SetValue(DependencyShadow.IsBlackoutProperty, false);
			InitializeComponent();
			DataContext = new MainViewModel();
		}
	}
}
