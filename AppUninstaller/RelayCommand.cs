/*
 * Adapts delegates given at construction to WPF's ICommand. Execute and CanExecute forward to them
 * and route exceptions to App.UpdateMessageFromException instead of the caller. The non-generic
 * RelayCommand wraps a parameterless Action.
 */
using System;

namespace AppUninstaller
{
    public class RelayCommand<T> : System.Windows.Input.ICommand
    {
        #region Constructors
        public RelayCommand(Action<T> executeMethod)
        { TargetExecuteMethod = executeMethod; }

        public RelayCommand(Action<T> executeMethod, Predicate<T> canExecuteMethod)
        { TargetExecuteMethod = executeMethod; TargetCanExecuteMethod = canExecuteMethod; }
        #endregion

        #region Private Properties
        Action<T> TargetExecuteMethod;
        Predicate<T> TargetCanExecuteMethod;
        #endregion

        #region ICommand Members

        /// <summary>
        /// Starts with an empty handler, so RaiseCanExecuteChanged can invoke the event without a
        /// null check when no one has subscribed. The event is raised only when the owner calls
        /// that method.
        /// </summary>
        public event EventHandler CanExecuteChanged = (o, e) =>
        { };

        public void RaiseCanExecuteChanged()
        {
            try
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RelayCommand<T> => RaiseCanExecuteChanged");
            }
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                // A parameter that is not a T, including null, returns true without consulting the
                // predicate.
                if (parameter is T)
                {
                    return
                        TargetCanExecuteMethod == null ||
                        TargetCanExecuteMethod((T)parameter);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RelayCommand<T> => CanExecute");
                // A predicate that throws disables the command.
                return false;
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                // The cast throws for a parameter of the wrong type, or for null when T is a value
                // type. The exception is caught and logged, and the delegate is not run.
                if (TargetExecuteMethod != null)
                    TargetExecuteMethod((T)parameter);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RelayCommand<T> => Execute");
            }
        }
        #endregion
    }

    /// <summary>
    /// RelayCommand&lt;T&gt; over a parameterless delegate; the command parameter is ignored.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action executeMethod) : base(parameter => executeMethod())
        { }
    }
}
