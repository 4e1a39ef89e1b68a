using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using TORVOVO.Core;
using TORVOVO.Core.Services;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Behavior to handle exceptions while setting the binding value (e.g. in a ViewModel setter).
    /// </summary>
    public class BindingExceptionHandleBehavior
    {
        #region Static Properties

        /// <summary>
        /// Gets the HandleExceptions attached property.
        /// </summary>
        public static readonly DependencyProperty HandleExceptionsProperty = DependencyProperty.RegisterAttached(
                "HandleExceptions",
                typeof(bool),
                typeof(BindingExceptionHandleBehavior),
                new PropertyMetadata(false, HandleExceptionsPropertyChanged));

        /// <summary>
        /// Gets the ExceptionsHandler attached property.
        /// </summary>
        /// <remarks>By default, BW Service ExceptionsHandler is used.</remarks>
        public static readonly DependencyProperty ExceptionsHandlerProperty = DependencyProperty.RegisterAttached(
                "ExceptionsHandler",
                typeof(IBindingExceptionHandler),
                typeof(BindingExceptionHandleBehavior));

        #endregion

        #region Methods

        /// <summary>
        /// Gets the HandleExceptions attached property value.
        /// </summary>
        /// <param name="obj">The bound object.</param>
        /// <returns>true if binding exceptions are handled; else, false.</returns>
        public static bool GetHandleExceptions(DependencyObject obj)
        {
            return (bool)obj.GetValue(HandleExceptionsProperty);
        }

        /// <summary>
        /// Sets the HandleExceptions attached property value.
        /// </summary>
        /// <param name="obj">The bound object.</param>
        /// <param name="value">true to handle binding exceptions; else, false.</param>
        public static void SetHandleExceptions(DependencyObject obj, bool value)
        {
            obj.SetValue(HandleExceptionsProperty, value);
        }

        /// <summary>
        /// Only UIElement targets get the handler; setting the property on any other object has no
        /// effect.
        /// </summary>
        private static void HandleExceptionsPropertyChanged(
            DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UIElement element = dependencyObject as UIElement;
            if (element != null)
            {
                if ((bool)args.NewValue)
                {
                    // SourceUpdated is raised only for bindings with NotifyOnSourceUpdated set, so
                    // bindings without it never reach this handler.
                    element.AddHandler(Binding.SourceUpdatedEvent, new EventHandler<DataTransferEventArgs>(HandleSourceUpdated));
                }
                else
                {
                    // A fresh delegate removes the earlier one because delegates to the same
                    // static method compare equal.
                    element.RemoveHandler(Binding.SourceUpdatedEvent, new EventHandler<DataTransferEventArgs>(HandleSourceUpdated));
                }
            }
        }

        /// <summary>
        /// The event bubbles, so this runs for source updates of any bound child of the element as
        /// well as the element itself.
        /// </summary>
        private static void HandleSourceUpdated(object sender, DataTransferEventArgs args)
        {
            var validationErrors = new List<ValidationError>(Validation.GetErrors(args.TargetObject));
            var bindingExpression = BindingOperations.GetBindingExpression(args.TargetObject, args.Property);
            // Acts only when the target has validation errors and the updated property is
            // data-bound.
            if (bindingExpression != null && validationErrors.Count > 0)
            {
                // Reloads the control from the source so that the rejected input no longer shows.
                bindingExpression.UpdateTarget();
                // A handler set on the target takes precedence over the one from the service
                // locator.
                var handler = GetExceptionsHandler(args.TargetObject);
                if (handler == null)
                {
                    try
                    {
                        // Any failure to resolve a handler is swallowed, and the errors are then
                        // dropped without being reported.
                        handler = BWServiceLocator.Current.GetInstance<IBindingExceptionHandler>();
                    }
                    catch
                    {
                    }
                }

                if (handler != null)
                {
                    foreach (var validationError in validationErrors)
                    {
                        // Errors from validation rules carry no exception and are not passed on.
                        if (validationError.Exception != null)
                        {
                            handler.Handle(validationError.Exception);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ExceptionsHandler attached property value.
        /// </summary>
        /// <param name="obj">The bound object.</param>
        /// <returns>Binding exceptions handler.</returns>
        public static IBindingExceptionHandler GetExceptionsHandler(DependencyObject obj)
        {
            return (IBindingExceptionHandler)obj.GetValue(ExceptionsHandlerProperty);
        }

        /// <summary>
        /// Sets the ExceptionsHandler attached property value.
        /// </summary>
        /// <param name="obj">The bound object.</param>
        /// <param name="value">Binding exceptions handler.</param>
        public static void SetExceptionsHandler(DependencyObject obj, IBindingExceptionHandler value)
        {
            obj.SetValue(ExceptionsHandlerProperty, value);
        }

        #endregion
    }
}
