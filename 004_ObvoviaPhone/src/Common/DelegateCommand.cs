/*
 * Adapts delegates to ICommand for binding. CanExecuteChanged fires only when
 * RaiseCanExecuteChanged is called, so callers must call it whenever the canExecute delegate's
 * answer may change.
 */
using System;
using System.Windows.Input;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// A command that runs a delegate; without a canExecute delegate it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Runs the delegate without checking CanExecute first.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            // The copy keeps a handler removed between the check and the call from causing a null
            // call.
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
