/*
 * An ICommand that runs a given delegate, with an optional predicate that decides whether it can
 * run. CanExecuteChanged is not tied to WPF's CommandManager, so callers must call
 * OnCanExecuteChanged themselves to make bound controls check CanExecute again. Destory turns the
 * command off for good by swapping both delegates.
 */
using System;
using System.Windows.Input;

namespace AutotuningModule
{
    public class RelayCommand : ICommand
    {
        #region Fields

        private Action<object> _execute;
        private Predicate<object> _canExecute;

        #endregion Fields

        public event EventHandler CanExecuteChanged;      

        #region Constructors

        public RelayCommand(Action<object> execute)          
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
        }

        /// <summary>
        /// Chains to the one-argument constructor, so execute is checked for null first.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
            : this(execute)
        {
            if (canExecute == null)
            {
                throw new ArgumentNullException("canExecute");
            }

            _canExecute = canExecute;
        }

        #endregion Constructors

        /// <summary>
        /// After this, CanExecute always returns false and Execute does nothing. It raises no
        /// CanExecuteChanged, so bound controls keep their old enabled state until
        /// OnCanExecuteChanged is called.
        /// </summary>
        public void Destory()
        {
            _canExecute = _ => false;
            _execute = _ => { return; };
        }

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            // A null predicate, which only the one-argument constructor leaves, means the command
            // can always run.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion ICommand Members
    }
}
