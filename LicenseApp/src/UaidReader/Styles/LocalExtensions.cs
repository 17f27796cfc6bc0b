/*
 * Helpers for template-based window chrome. ForWindowFromTemplate finds the Window that a
 * templated element belongs to and runs an action on it. The close-button handlers in WindowStyle
 * and DialogStyle use it to close the hosting window through SystemCommands.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace UaidReader.Styles
{
	internal static class LocalExtensions
	{
		public static void ForWindowFromTemplate(this object templateFrameworkElement, Action<Window> action)
		{
			// The sender must be a FrameworkElement. When its templated parent is not a Window,
			// the action is not run.
			if ((templateFrameworkElement as FrameworkElement).TemplatedParent is Window window)
			{
				action(window);
			}
		}

		public static IntPtr GetWindowHandle(this Window window)
		{
			// The handle is IntPtr.Zero until the window's native source has been created.
			return new WindowInteropHelper(window).Handle;
		}
	}
	public class WindowStyle : ResourceDictionary
	{
		private void CloseButtonClick(object sender, RoutedEventArgs e)
		{
			sender.ForWindowFromTemplate(delegate(Window w)
			{
				SystemCommands.CloseWindow(w);
			});
		}
	}
	public class DialogStyle
	{
		private void CloseButtonClick(object sender, RoutedEventArgs e)
		{
			sender.ForWindowFromTemplate(delegate(Window w)
			{
				SystemCommands.CloseWindow(w);
			});
		}
	}
}
