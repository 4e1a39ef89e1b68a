using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace TORVOVO.DataPipeline.App.Mvvm.Prism5
{
    /// <summary>
    /// Keeps the validation errors of each property and calls back when the errors of a property
    /// change, so that a view model can raise INotifyDataErrorInfo.ErrorsChanged.
    /// </summary>
    public class ErrorsContainer<T>
    {
        private static readonly T[] NoErrors = new T[0];
        private readonly Action<string> _raiseErrorsChanged;
        private readonly Dictionary<string, List<T>> _validationResults = new Dictionary<string, List<T>>();

        public ErrorsContainer(Action<string> raiseErrorsChanged)
        {
            if (raiseErrorsChanged == null)
            {
                throw new ArgumentNullException("raiseErrorsChanged");
            }

            _raiseErrorsChanged = raiseErrorsChanged;
        }

        public bool HasErrors
        {
            get { return _validationResults.Count != 0; }
        }

        public IEnumerable<T> GetErrors(string propertyName)
        {
            List<T> errors;
            return _validationResults.TryGetValue(propertyName ?? string.Empty, out errors) ? errors : (IEnumerable<T>)NoErrors;
        }

        public void SetErrors<TProperty>(Expression<Func<TProperty>> propertyExpression, IEnumerable<T> propertyErrors)
        {
            SetErrors(PropertySupport.ExtractPropertyName(propertyExpression), propertyErrors);
        }

        /// <summary>
        /// Replaces the errors of a property; an empty list clears them. ErrorsChanged is raised
        /// only when the property had errors or gets some.
        /// </summary>
        public void SetErrors(string propertyName, IEnumerable<T> newValidationResults)
        {
            var key = propertyName ?? string.Empty;
            var hasCurrent = _validationResults.ContainsKey(key);
            var newResults = newValidationResults == null ? new List<T>() : newValidationResults.ToList();

            if (!hasCurrent && newResults.Count == 0)
            {
                return;
            }

            if (newResults.Count > 0)
            {
                _validationResults[key] = newResults;
            }
            else
            {
                _validationResults.Remove(key);
            }

            _raiseErrorsChanged(propertyName);
        }
    }
}
