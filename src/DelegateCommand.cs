using System;
using System.Windows.Input;

namespace DraroNia
{
    /// <summary>
    /// Generic command
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// Whether a command can be executed.
        /// </summary>
        private readonly Predicate<object> _canExecute;
        /// <summary>
        /// Performing an action.
        /// </summary>
        private readonly Action<object> _execute;
    
        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand"/> class.
        /// </summary>
        /// <param name="execute">The execute.</param>
        /// <param name="canExecute">The can execute.</param>
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }
    
        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand"/> class.
        /// </summary>
        /// <param name="execute">The execute.</param>
        public DelegateCommand(Action<object> execute) : this(execute, null)
        {
        }
    
        #region ICommand Members
        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <returns type="System.Boolean">
        /// true if this command can be executed; otherwise, false.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always runnable, so a command built with only an
            // action is never disabled.
            if (_canExecute == null)
            {
                return true;
            }
            return _canExecute(parameter);
        }
    
        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        public void Execute(object parameter)
        {
            // The action runs without consulting CanExecute; a caller invoking Execute directly
            // bypasses the predicate.
            _execute(parameter);
        }
        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    
        /// <summary>
        /// Changes can execute.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Nothing else raises CanExecuteChanged, so callers must invoke this after any state
            // the predicate reads changes, or bound controls keep their old enabled state.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        #endregion
    
    }
}
