/*
 * An ICommand that runs an action with a typed parameter and never raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace ValtaLor.T4RDock.Models.BaseClasses
{
    /// <summary>
    /// The relay command with a typed parameter
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        /// <summary>
        /// Handlers are dropped, so bound controls never ask CanExecute again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            // A null parameter or one of type T can run; any other type makes CanExecute false.
            return parameter == null || parameter is T;
        }

        public void Execute(object parameter)
        {
            // A null parameter, or one of another type, reaches the action as default(T), for
            // example 0 for int.
            _execute(parameter is T typed ? typed : default(T));
        }
    }
}
