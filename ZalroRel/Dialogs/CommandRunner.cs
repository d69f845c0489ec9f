/*
 * Wraps delegates as a WPF ICommand: Execute calls whatever is attached to execute, and CanExecute
 * returns canExecute's answer, or true when nothing is attached.
 */
using System;
using System.Windows.Input;

namespace ZalroRel.Dialogs
{
    public class CommandRunner : ICommand
    {
        public event Action<object> execute;
        public event Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            if (canExecute != null)
                return canExecute(parameter);

            return true;
        }

        public void Execute(object parameter)
        {
            if (execute != null)
                execute(parameter);
        }
    }
}
