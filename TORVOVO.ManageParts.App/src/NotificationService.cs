/*
 * Prism BindableBase extended with expression-based change notification: the property name is read
 * from the lambda by ExpressionHelper.Name and passed to the string-based RaisePropertyChanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using TORVOVO.ShellAppCommunication.AddInView.V4.Notification;
using Prism.Mvvm;

namespace TORVOVO.ManageParts.App
{
    public class NotificationService : BindableBase
    {
        protected virtual void OnPropertyChanged<T>(Expression<System.Func<T>> expression)
        {
            RaisePropertyChanged(expression);
        }

        protected void RaisePropertyChanged<T>(Expression<System.Func<T>> expression)
        {
            var propertyName = ExpressionHelper.Name(expression);
            RaisePropertyChanged(propertyName);
        }
    }
}
