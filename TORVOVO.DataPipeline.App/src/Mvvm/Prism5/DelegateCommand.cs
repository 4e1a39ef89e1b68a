using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TORVOVO.DataPipeline.App.Mvvm.Prism5
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other
    /// objects by invoking delegates. The default return value for the
    /// CanExecute method is 'true'.
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="DelegateCommand" />.
        /// </summary>
        /// <param name="executeMethod">
        /// Delegate to execute when Execute is called on the command.
        /// </param>
        /// <remarks><see cref="CanExecute" /> will always return true.</remarks>
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="DelegateCommand" />.
        /// </summary>
        /// <param name="executeMethod">
        /// Delegate to execute when Execute is called on the command.
        /// </param>
        /// <param name="canExecuteMethod">
        /// Delegate to execute when CanExecute is called on the command.
        /// </param>
        /// <exception cref="ArgumentNullException">When <paramref name="executeMethod" /> or <paramref name="canExecuteMethod" /> is <see langword="null" />.</exception>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), o => canExecuteMethod())
        {
            // The delegates are wrapped in lambdas before this check runs, so without it a null
            // delegate would only fail when the command is first queried or executed.
            if (executeMethod == null || canExecuteMethod == null)
            {
                throw new ArgumentNullException("executeMethod", "Neither the executeMethod nor the canExecuteMethod delegates can be null.");
            }
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Creates a command that runs an awaitable handler and can always be executed.
        /// </summary>
        /// <param name="executeMethod">Handler returning a task, run when the command is executed.</param>
        public static DelegateCommand FromAsyncHandler(Func<Task> executeMethod)
        {
            // A Func<Task> cannot convert to Action, so this reaches the private constructor
            // below.
            return new DelegateCommand(executeMethod);
        }

        /// <summary>
        /// Creates a command that runs an awaitable handler, guarded by a can-execute delegate.
        /// </summary>
        /// <param name="executeMethod">Handler returning a task, run when the command is executed.</param>
        /// <param name="canExecuteMethod">Delegate deciding whether the command can be executed.</param>
        public static DelegateCommand FromAsyncHandler(Func<Task> executeMethod, Func<bool> canExecuteMethod)
        {
            return new DelegateCommand(executeMethod, canExecuteMethod);
        }

        /// <summary>
        /// Method to determine if the command can be executed
        /// </summary>
        public virtual bool CanExecute()
        {
            // Null is passed because the wrapping lambdas ignore the parameter.
            return CanExecute(null);
        }

        /// <summary>
        ///  Method to invoke when the Command is executed
        /// </summary>
        public virtual async Task Execute()
        {
            // The base Execute is awaited here, so the handler's task is awaited before this task
            // ends.
            await Execute(null);
        }

        #endregion Public Methods

        #region Private Constructors

        /// <summary>
        /// Kept private so callers reach the task-returning form only through FromAsyncHandler;
        /// CanExecute always returns true.
        /// </summary>
        private DelegateCommand(Func<Task> executeMethod)
            : this(executeMethod, () => true)
        {
        }

        /// <summary>
        /// The wrapping lambda returns the handler's Task instead of discarding it.
        /// </summary>
        private DelegateCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), o => canExecuteMethod())
        {
            if (executeMethod == null || canExecuteMethod == null)
            {
                throw new ArgumentNullException("executeMethod", "Neither the executeMethod nor the canExecuteMethod delegates can be null.");
            }
        }

        #endregion Private Constructors
    }
}
