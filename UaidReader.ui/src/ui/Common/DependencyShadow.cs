/*
 * Registers three boolean Window dependency properties and resolves the window currently in use.
 */
using System.Linq;
using System.Windows;

namespace UaidReader.ui.Common
{
	public static class DependencyShadow
	{
		public static readonly DependencyProperty IsBlackoutProperty = DependencyProperty.Register("IsBlackout", typeof(bool), typeof(Window));
		public static readonly DependencyProperty IsShadowProperty = DependencyProperty.Register("IsShadow", typeof(bool), typeof(Window));
		public static readonly DependencyProperty AnimationBackgroundProperty = DependencyProperty.Register("AnimationBackground", typeof(bool), typeof(Window));

		public static Window ActiveWindow {
			get {
				// SingleOrDefault throws if several windows report IsActive; when none does, such
				// as while the application is in the background, the main window is used instead.
				Window window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
				if(window == null)
					window = Application.Current.MainWindow;
				return window;
			}
		}
	}
}
