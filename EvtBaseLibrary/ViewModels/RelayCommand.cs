using System;
using System.Windows.Input;

namespace EvtBaseLibrary.ViewModels
{
    /// <summary>
    /// A command that runs an action with the command parameter; it can always execute.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> _Execute;

        public RelayCommand(Action<T> execute)
        {
            _Execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _Execute((T)parameter);
        }
    }
}
