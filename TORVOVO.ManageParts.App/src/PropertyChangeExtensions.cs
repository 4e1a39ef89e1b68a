// Written for the build: WhenPropertyChanges(() => source.Property).Then(action), with which the view
// models follow a property of another view model.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Prism.Mvvm;

namespace TORVOVO.ManageParts.App
{
    public static class PropertyChangeExtensions
    {
        public static PropertyChangeSubscription WhenPropertyChanges<T>(this INotifyPropertyChanged source, Expression<Func<T>> property)
        {
            return new PropertyChangeSubscription(source, PropertySupport.ExtractPropertyName(property));
        }
    }

    public class PropertyChangeSubscription
    {
        private readonly INotifyPropertyChanged _source;
        private readonly string _propertyName;

        public PropertyChangeSubscription(INotifyPropertyChanged source, string propertyName)
        {
            _source = source;
            _propertyName = propertyName;
        }

        /// <summary>Runs action each time the source raises the change of the property (or of all its properties).</summary>
        public void Then(Action action)
        {
            _source.PropertyChanged += (sender, args) =>
            {
                if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == _propertyName)
                {
                    action();
                }
            };
        }
    }
}
