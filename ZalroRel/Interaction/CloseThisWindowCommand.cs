/*
 * A single shared ICommand that closes the Window passed as its command parameter and ignores any
 * other parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ZalroRel.Interaction
{
    public class CloseThisWindowCommand : ICommand
    {
        /// <summary>
        /// The private constructor makes this the only instance.
        /// </summary>
        public static readonly ICommand Instance = new CloseThisWindowCommand();

        private CloseThisWindowCommand()
        {
        }


        public bool CanExecute(object parameter)
        {
            return (parameter != null && parameter is Window);
        }

        /// <summary>
        /// The shown code never raises this event.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Window parentWindow = (Window)parameter;
                parentWindow.Close();
            }
        }
    }
}
