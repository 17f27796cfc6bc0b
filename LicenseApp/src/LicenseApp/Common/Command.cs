/*
 * Wraps an Action as a WPF ICommand: Execute ignores its parameter and runs the action, and
 * CanExecute is true whenever no predicate was given. Bound controls ask CanExecute again only
 * after OnChangeCanExecute raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace LicenseApp.Common
{
    /// <summary>
    /// A command running an Action; the optional can-execute is asked again after OnChangeCanExecute.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action action;

        private readonly Func<bool> canExecute;

        public event EventHandler CanExecuteChanged;

        public Command(Action action, Func<bool> canExecute = null)
        {
            this.action = action;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            action();
        }

        public void OnChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
