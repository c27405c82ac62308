using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace UnifiedGUI.Framework
{
    /// <summary>
    /// A command shared between view models: each registers its own command here, and executing
    /// the proxy executes every registered command that can execute.
    /// </summary>
    public class CommandProxy : ICommand
    {
        #region Fields
        private readonly List<ICommand> _commands = new List<ICommand>();
        #endregion

        #region Methods
        public void RegisterCommand(ICommand command)
        {
            _commands.Add(command);
        }
        #endregion

        #region ICommand interface
        public bool CanExecute(object parameter) { return _commands.Any(c => c.CanExecute(parameter)); }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            foreach (var command in _commands.ToArray())
            {
                if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }
        #endregion
    }
}
