using System.Windows;

namespace UaidReader.ui.Forms
{
    /// <summary>
    /// Base of the program's dialogs: a window centred on its owner and kept out of the task bar.
    /// </summary>
    public class ChildWindow : Window
    {
        public ChildWindow() : this(Application.Current?.MainWindow)
        {
        }

        public ChildWindow(Window owner)
        {
            // Only a window already shown can own another; without one the dialog centres on screen.
            if (owner != null && owner.IsLoaded)
                Owner = owner;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
        }
    }
}
