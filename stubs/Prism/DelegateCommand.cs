// Stand-in for the Prism library (Microsoft.Practices.Prism), which is not served here: the
// delegate commands that EvKit's view models bind. A command runs its action and can always run.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        // The command can always run, so this never changes.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute() => execute();

        void ICommand.Execute(object parameter) => execute();
    }

    /// <summary>A command whose action takes the command parameter as a T.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        // The command can always run, so this never changes.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(T parameter) => execute(parameter);

        void ICommand.Execute(object parameter) => execute(parameter == null ? default : (T)parameter);
    }
}
