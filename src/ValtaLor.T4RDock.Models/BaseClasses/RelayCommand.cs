using System;
using System.Windows.Input;

namespace ValtaLor.T4RDock.Models.BaseClasses
{
    /// <summary>
    /// The relay command Class
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        /// <summary>
        /// Raised only when OnCanExecuteChanged is called; this command never requeries on its own.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Relay Command with parameter
        /// </summary>
        /// <param name="execute"></param>
        public RelayCommand(Action<object> execute) : this(execute, (o) => true)
        {
        }

        /// <summary>
        /// The Constructor
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raises the CanExecuteChanged event
        /// </summary>
        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, new EventArgs());
        }

        /// <summary>
        /// Checks if object can be executed
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // The one-argument constructor supplies an always-true predicate. An explicitly passed
            // canExecute must not be null, or this call throws.
            return _canExecute(parameter);
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // Callers must pass a non-null execute, because it is invoked here without a check.
            _execute(parameter);
        }
    }
}
