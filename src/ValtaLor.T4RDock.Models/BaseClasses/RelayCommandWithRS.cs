/*
 * Wraps an execute delegate and an optional predicate as a WPF ICommand. Its CanExecuteChanged
 * subscriptions are forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute by
 * itself and the command never raises the event.
 */
using System;
using System.Windows.Input;

namespace ValtaLor.T4RDock.Models.BaseClasses
{
    public class RelayCommandWithRS : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        public event EventHandler CanExecuteChanged
        {
            // Handlers are stored on the static CommandManager event, and the command keeps no
            // subscriber list of its own.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommandWithRS(Action<object> execute) : this(execute, null)
        {
        }

        public RelayCommandWithRS(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate, as the one-argument constructor passes, leaves the command always
            // enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
