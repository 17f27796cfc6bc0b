/*
 * Helpers for window templates: one runs an action on the Window that templates an element, and
 * the other gets a window's Win32 handle.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace UaidReader.Styles
{
    static class LocalExtensions
    {
        public static void ForWindowFromTemplate(this object templateFrameworkElement, Action<Window> action)
        {
            // The argument must be a FrameworkElement or the cast throws; elements whose templated
            // parent is not a Window are ignored.
            if (((FrameworkElement)templateFrameworkElement).TemplatedParent is Window window)
            {
                action(window);
            }
        }

        public static IntPtr GetWindowHandle(this Window window)
        {
            return new WindowInteropHelper(window).Handle;
        }
    }
}
