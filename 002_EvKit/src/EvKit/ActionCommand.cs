using System;
using System.Windows.Input;

namespace EvKit
{
    /// <summary>
    /// MVVM Command Pattern
    /// Needed for button commands instead of event
    /// If there is even one event:
    /// https://stackoverflow.com/questions/436122/can-mvvm-be-realized-without-event-handlers-at-all
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action _action;

        public ActionCommand(Action action)
        {
            _action = action;
        }

        /// <summary>
        /// Runs the wrapped action and ignores the command parameter.
        /// </summary>
        public void Execute(object parameter)
        {
            _action();
        }

        /// <summary>
        /// Always returns true, so controls bound to this command stay enabled.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
