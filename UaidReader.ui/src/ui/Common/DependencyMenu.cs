/*
 * Registers MenuItems-typed Menu dependency properties, one owned by Page and one by Window, so
 * either kind of host can carry a menu.
 */
using System.Windows;
using System.Windows.Controls;
using UaidReader.ui.Controls;

namespace UaidReader.ui.Common
{
	public static class DependencyMenu
	{
		public static readonly DependencyProperty MenuProperty =
		DependencyProperty.Register("Menu", typeof(MenuItems), typeof(Page));
		public static readonly DependencyProperty WindowMenuProperty =
		DependencyProperty.Register("Menu", typeof(MenuItems), typeof(Window));
	}

}
