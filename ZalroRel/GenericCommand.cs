/*
 * Adapts a pair of delegates to WPF's ICommand: Execute forwards its parameter to the execute
 * action, and CanExecute asks the optional predicate, treating a missing one as always allowed.
 */
using System;
using System.Windows.Input;

namespace ZalroRel
{
    public class GenericCommand : ICommand
    {
        public Func<object, bool> canExecute { get; set; }
        public Action<object> execute { get; set; }
        public GenericCommand(Action<object> execute)
        {
            this.execute = execute;
        }
        public GenericCommand(Func<object, bool> canExecute, Action<object> execute)
            : this(execute)
        {
            this.canExecute = canExecute;
        }
        #region ICommand Members

        /// <summary>
        /// Nothing in this class raises this event.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            if (this.canExecute == null)
                return true;
            return this.canExecute(parameter);
        }

        //The method to execute
        public void Execute(object parameter)
        {
            // A null action makes Execute a no-op rather than throwing.
            if (this.execute != null)
                this.execute(parameter);
        }

        #endregion
    }
}
