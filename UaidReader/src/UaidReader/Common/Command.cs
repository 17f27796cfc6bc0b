/*
 * Wraps a delegate as an ICommand: Execute passes its parameter to the delegate, and
 * OnChangeCanExecute raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace UaidReader.Common
{
    public class Command : ICommand
    {
        Action<object> action;

        public event EventHandler CanExecuteChanged;

        public Command(Action<object> action)
        {
            this.action = action;        
        }

        public bool CanExecute(object parameter)
        {
            // Always true, so bound controls are never disabled through this command.
            return true;
        }

        public void Execute(object parameter)
        {
            action(parameter);
        }

        public void OnChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
