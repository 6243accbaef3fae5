/*
 * Wraps a pair of delegates as a WPF command: Execute passes the parameter to the given action,
 * and CanExecute asks the optional predicate. Change notices come from
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace DradaTra.Commands
{
    public class QueueExtensionCommand : ICommand
    {
        private Action<object> _Execute;
        private Func<object, bool> _CanExecute;

        //Constructor
        public QueueExtensionCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        //Methods
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return _CanExecute == null || _CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _Execute(parameter);
        }

        //Events
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Handlers join the global requery event, so WPF asks CanExecute again whenever it
                // suggests a requery.
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }
}
