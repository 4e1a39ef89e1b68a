using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TORVOVO.DataPipeline.App.Mvvm.Prism5
{
    /// <summary>
    /// The base of the delegate commands: it keeps the execute and can-execute delegates, raises
    /// CanExecuteChanged on request and tracks whether the command is active.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand, IActiveAware
    {
        private readonly Func<object, Task> _executeMethod;
        private readonly Func<object, bool> _canExecuteMethod;
        private bool _isActive;

        protected DelegateCommandBase(Action<object> executeMethod, Func<object, bool> canExecuteMethod)
        {
            // Both delegates are required. The exception names executeMethod even when only
            // canExecuteMethod is null.
            if (executeMethod == null || canExecuteMethod == null)
            {
                throw new ArgumentNullException("executeMethod", Resources.DelegateCommandDelegatesCannotBeNull);
            }

            // The synchronous action is wrapped in a completed task, so both constructors share
            // one asynchronous execute path.
            _executeMethod = parameter =>
            {
                executeMethod(parameter);
                return Task.FromResult(true);
            };
            _canExecuteMethod = canExecuteMethod;
        }

        protected DelegateCommandBase(Func<object, Task> executeMethod, Func<object, bool> canExecuteMethod)
        {
            if (executeMethod == null || canExecuteMethod == null)
            {
                throw new ArgumentNullException("executeMethod", Resources.DelegateCommandDelegatesCannotBeNull);
            }

            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // IsActiveChanged fires only when the value actually changes.
                if (_isActive != value)
                {
                    _isActive = value;
                    OnIsActiveChanged();
                }
            }
        }

        /// <summary>
        /// Call this when the can-execute state may have changed, so bound controls query it again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The async void form returns nothing to the caller. An exception from the delegate is
        /// rethrown on the captured synchronization context.
        /// </summary>
        async void ICommand.Execute(object parameter)
        {
            await Execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }

        protected async Task Execute(object parameter)
        {
            await _executeMethod(parameter);
        }

        protected bool CanExecute(object parameter)
        {
            return _canExecuteMethod(parameter);
        }
    }
}
