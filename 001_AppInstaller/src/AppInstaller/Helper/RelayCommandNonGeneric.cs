using System;
using System.Windows.Input;

namespace AppInstaller.Helper
{
    /// <summary>
    /// ICommand over parameterless delegates, beside RelayCommand&lt;T&gt;. CanExecuteChanged fires
    /// only when RaiseCanExecuteChanged is called; WPF does not re-query it on its own.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private Action TargetExecuteMethod;

        private Func<bool> TargetCanExecuteMethod;


        /// <summary>
        /// Because of the empty delegate the event is never null, so raising it needs no null
        /// check.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };


        public RelayCommand(Action executeMethod)
        {
            TargetExecuteMethod = executeMethod;
        }

        public RelayCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            TargetExecuteMethod = executeMethod;
            TargetCanExecuteMethod = canExecuteMethod;
        }

        public void RaiseCanExecuteChanged()
        {
            try
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
            catch (System.Exception ex)
            {
                Helper.WriteException(ex, "RaiseCanExecuteChanged", App.TempPath);
            }
        }

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            try
            {
                // The parameter is ignored; with no predicate the command can always run.
                return TargetCanExecuteMethod == null ? true : TargetCanExecuteMethod();
            }
            catch (System.Exception ex)
            {
                Helper.WriteException(ex, "CanExecute", App.TempPath);
                return false;
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                // The parameter is ignored; a failure is logged and nothing else runs.
                TargetExecuteMethod?.Invoke();
            }
            catch (System.Exception ex)
            {
                Helper.WriteException(ex, "Execute", App.TempPath);
            }
        }

        #endregion
    }
}
