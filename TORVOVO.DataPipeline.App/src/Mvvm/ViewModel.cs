using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.DataPipeline.App.Properties;
using Resources = TORVOVO.DataPipeline.App.Properties.Resources;

namespace TORVOVO.DataPipeline.App.Mvvm
{
    /// <summary>
    /// Adds DataAnnotations validation to property change notification and reports the results
    /// through INotifyDataErrorInfo.
    /// </summary>
    public abstract class ViewModel : BindableBase, INotifyDataErrorInfo
    {
        readonly Lazy<ErrorsContainer<string>> _errorsContainer;

        protected ViewModel()
        {
            // The container is created on first access. Its callback raises ErrorsChanged for each
            // property whose errors change.
            _errorsContainer = new Lazy<ErrorsContainer<string>>(() => new ErrorsContainer<string>(RaiseErrorsChanged));
        }

        protected ErrorsContainer<string> ErrorsContainer
        {
            get { return _errorsContainer.Value; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            get { return ErrorsContainer.HasErrors; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            return ErrorsContainer.GetErrors(propertyName);
        }

        /// <summary>
        /// Set the value of the backing storage for this property, validate the new value, 
        /// and if the new value is different, notify listeners that the value has changed and 
        /// re-validate the property.
        /// </summary>
        protected override bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // If the value hasn't changed, don't send any notifications
            // or trigger any validation
            if (Equals(storage, value))
            {
                return false;
            }

            // Set the backing storage to the new value and notify 
            // any listeners that the value has changed
            storage = value;
            // Listeners see the new value before validation runs, so errors still belong to the
            // old value until ErrorsChanged follows.
            OnPropertyChanged(propertyName);

            // If the propertyName is null or empty, we can't validate it
            if (!string.IsNullOrEmpty(propertyName))
            {
                // Every actual change triggers validation. This override does not call
                // base.SetProperty.
                ValidateProperty(propertyName);
            }

            return true;
        }

        /// <summary>
        /// Get all of the validation errors for the specified property.
        /// Null will be returned if there are no errors for the specified property.
        /// </summary>
        public IEnumerable<string> GetErrors<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            string propertyName = PropertySupport.ExtractPropertyName(propertyExpression);
            return ErrorsContainer.GetErrors(propertyName);
        }

        /// <summary>
        /// Fires the ErrorsChanged event.
        /// </summary>
        protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs e)
        {
            EventHandler<DataErrorsChangedEventArgs> handler = ErrorsChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Clears any existing errors for the specified property 
        /// and then sets the new list of validation errors for that property.
        /// The errors are only set if they have changed.
        /// </summary>
        protected void SetErrors<TProperty>(Expression<Func<TProperty>> propertyExpression, IEnumerable<string> errors)
        {
            ErrorsContainer.SetErrors(propertyExpression, errors);
        }

        /// <summary>
        /// Clears any existing errors for a property and then sets
        /// the new list of validation errors for that property.  
        /// The errors are only set if they have changed.
        /// </summary>
        protected void SetErrors(string propertyName, IEnumerable<string> errors)
        {
            ErrorsContainer.SetErrors(propertyName, errors);
        }

        protected bool ValidateProperty<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            string propertyName = PropertySupport.ExtractPropertyName(propertyExpression);
            return ValidateProperty(propertyName);
        }

        protected virtual bool ValidateProperty(string propertyName)
        {
            // An empty name also throws ArgumentNullException.
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            // The name must match a property found by GetRuntimeProperty; otherwise an
            // ArgumentException is thrown.
            var propertyInfo = GetType().GetRuntimeProperty(propertyName);
            if (propertyInfo == null)
                throw new ArgumentException(Resources.InvalidPropertyName, propertyName);

            var propertyErrors = new List<string>();
            // The list is stored even when empty, which clears earlier errors for this property.
            bool isValid = TryValidateDataAnnotations(propertyInfo, propertyErrors);

            // Set the property errors
            SetErrors(propertyName, propertyErrors);

            return isValid;
        }

        /// <summary>
        /// Validates all properties on the object.
        /// </summary>
        /// <remarks>Includes public AND internal properties.</remarks>
        /// <returns>True if all value from all of the ValidationAttributes pass, 
        /// otherwise false.</returns>
        protected bool ValidateProperties()
        {
            // Only properties carrying at least one ValidationAttribute are re-checked. Errors set
            // by hand on other properties stay as they are.
            foreach (var propertyInfo in GetType().GetRuntimeProperties()
                        .Where(p => p.GetCustomAttributes(typeof(ValidationAttribute)).Any()))
            {
                var propertyErrors = new List<string>();

                // Validate the Data Annotations
                TryValidateDataAnnotations(propertyInfo, propertyErrors);

                // Set the property errors
                SetErrors(propertyInfo.Name, propertyErrors);
            }

            // The result also counts errors on properties that were not validated in this pass.
            return !HasErrors;
        }

        private bool TryValidateDataAnnotations(PropertyInfo propertyInfo, List<string> errors)
        {
            var validationResults = new List<ValidationResult>();
            // The context wraps this object, so attributes such as CustomDAValidation can read
            // sibling properties through ObjectInstance.
            var validationContext = new ValidationContext(this) { MemberName = propertyInfo.Name };

            // Only the attributes on this one property are run. Its getter is invoked to get the
            // value.
            bool isValid = Validator.TryValidateProperty(
                propertyInfo.GetValue(this),
                validationContext,
                validationResults);

            // Add any violations to the property errors
            if (validationResults.Any())
            {
                errors.AddRange(validationResults.Select(r => r.ErrorMessage));
            }

            return isValid;
        }

        private void RaiseErrorsChanged(string propertyName)
        {
            // Called by the container; it is never raised directly for validation.
            OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
