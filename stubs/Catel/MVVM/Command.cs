// Stand-in for Catel (Catel.MVVM.Command and Command<T>): ICommand wrappers around an action,
// bound by buttons in XAML and executed directly by code (vm.LeftFolderTapped.Execute(pair)).
using System;
using System.Windows.Input;

namespace Catel.MVVM
{
    /// <summary>
    /// Command without a parameter. Execute runs the action synchronously on the calling thread;
    /// the command can always execute.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action _execute;

        public Command(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Never raised: the program gives its commands no can-execute condition.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute()
        {
            _execute();
        }

        void ICommand.Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// Command taking a parameter of type T. Execute(T) runs the action synchronously; the
    /// ICommand form passes a T parameter through (null or another type gives default(T)).
    /// </summary>
    public class Command<T> : ICommand
    {
        private readonly Action<T> _execute;

        public Command(Action<T> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Never raised: the program gives its commands no can-execute condition.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(T parameter)
        {
            _execute(parameter);
        }

        void ICommand.Execute(object parameter)
        {
            _execute(parameter is T ? (T)parameter : default(T));
        }
    }
}
