using System;
using System.Reflection;
using System.Threading.Tasks;

namespace TORVOVO.DataPipeline.App.Mvvm.Prism5
{
    /// <summary>
    /// A delegate command whose handlers take a parameter of type T. T must be a reference type or
    /// a Nullable, since WPF may pass null before a binding has a value.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, o => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(o => executeMethod((T)o), o => canExecuteMethod((T)o))
        {
            if (executeMethod == null || canExecuteMethod == null)
            {
                throw new ArgumentNullException("executeMethod", Resources.DelegateCommandDelegatesCannotBeNull);
            }

            TypeInfo genericTypeInfo = typeof(T).GetTypeInfo();
            if (genericTypeInfo.IsValueType && (!genericTypeInfo.IsGenericType || !typeof(Nullable<>).GetTypeInfo().IsAssignableFrom(genericTypeInfo.GetGenericTypeDefinition().GetTypeInfo())))
            {
                throw new InvalidCastException(Resources.DelegateCommandInvalidGenericPayloadType);
            }
        }

        public virtual bool CanExecute(T parameter)
        {
            return base.CanExecute(parameter);
        }

        public virtual Task Execute(T parameter)
        {
            return base.Execute(parameter);
        }
    }
}
