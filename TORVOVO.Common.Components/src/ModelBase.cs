// Written for the build: the base of this assembly's models (advanced settings, printer info and
// its checks); like ViewModelBase it raises PropertyChanged for the models' bindings.
namespace TORVOVO.Common.Components
{
    public abstract class ModelBase : ViewModelBase
    {
        /// <summary>Lets a view model tell its model's bindings that a value the model computes has changed.</summary>
        public new void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }
}
