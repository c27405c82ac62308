/*
 * Wraps delegates as a WPF ICommand: Execute runs the given action, CanExecute asks the optional
 * predicate, and requery notices come from the CommandManager.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace TDPManager.MVVM
{
    public class RelayCommand : ICommand
    {
    #region Fields
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
    #endregion

    #region Constructors
        public RelayCommand(Action<object> execute) : this(execute, null) { }
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }
    #endregion

    #region ICommand interface
        [DebuggerStepThrough]
        public bool CanExecute(object parameter) { return _canExecute == null || _canExecute(parameter); }
        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF re-evaluates CanExecute
        /// on its own triggers; the command never raises this event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public void Execute(object parameter) { _execute(parameter); }
    #endregion
    }
}
