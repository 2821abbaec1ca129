/*
 * Wraps a parameterless Action as a WPF ICommand that is always enabled.
 */
using System;
using System.Windows.Input;

namespace EvKit
{
    public class CommandViewModel : ICommand
    {
        readonly Action _action;

        public CommandViewModel(Action action)
        {
            _action = action;
        }

        public void Execute(object o)
        {
            _action.Invoke();
        }

        public bool CanExecute(object o)
        {
            return true;
        }

        /// <summary>
        /// Add and remove do nothing because CanExecute never changes, so no subscriber is ever
        /// notified.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
