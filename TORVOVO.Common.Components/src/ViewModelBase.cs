// Written for the build: the base of this assembly's view models (GS1 builder, advanced settings,
// printer info), which raise PropertyChanged by name or by a property expression, and say whether
// their values are valid.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace TORVOVO.Common.Components
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Lets a view that owns its view model release it (the batch-print job tab disposes its job view model).</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>Run by the page that shows this view model when it becomes the active one (set by the view models and copied by Clone).</summary>
        public Action OnActivated { get; set; }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Whether the values entered are acceptable (the advanced settings dialog asks before it closes).</summary>
        public virtual bool GetIsValid()
        {
            return true;
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression;
            RaisePropertyChanged(member?.Member.Name);
        }
    }
}
