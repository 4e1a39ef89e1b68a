// Written for the build: the view model over one model (advanced settings, printer info); the
// model is public so that the views bind through it ("Model.SupplyCheck") and a clone can set it.
namespace TORVOVO.Common.Components
{
    public abstract class ViewModelBase<TModel> : ViewModelBase
        where TModel : ModelBase
    {
        private TModel _model;

        public TModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }
    }
}
