/*
 * Generic ICommand that forwards Execute to an Action<T> and CanExecute to an optional
 * Predicate<T>, so WPF bindings can call view-model methods. CanExecuteChanged fires only when
 * RaiseCanExecuteChanged is called, and every member logs and swallows its exceptions.
 */
using System;
using System.Windows.Input;

namespace AppInstaller.Helper
{
    public class RelayCommand<T> : ICommand
    {
        private Action<T> TargetExecuteMethod;

        private Predicate<T> TargetCanExecuteMethod;


        /// <summary>
        /// Starting from an empty delegate keeps the event from ever being null, so raising it
        /// needs no check.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };


        public RelayCommand(Action<T> executeMethod)
        {
            TargetExecuteMethod = executeMethod;
        }

        public RelayCommand(Action<T> executeMethod, Predicate<T> canExecuteMethod)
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
                // A parameter that is not a T, including null, skips the predicate and is reported
                // as executable. A predicate that throws reports false.
                if (parameter is T)
                {
                    return TargetCanExecuteMethod == null ? true : TargetCanExecuteMethod((T)parameter);
                }

                return true;
            }
            catch (System.Exception ex)
            {
                Helper.WriteException(ex, "CanExecute", App.TempPath);
                return false;
            }
        }

        /// <summary>
        /// A parameter of another type makes the cast throw; the exception is logged and nothing
        /// runs.
        /// </summary>
        public void Execute(object parameter)
        {
            try
            {
                if (TargetExecuteMethod != null)
                    TargetExecuteMethod((T)parameter);
            }
            catch (System.Exception ex)
            {
                Helper.WriteException(ex, "Execute", App.TempPath);
            }
        }

        #endregion
    }
}
