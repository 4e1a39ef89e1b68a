/*
 * Pairs one template field name with the data column mapped to it. Both setters go through
 * SetProperty, so bound views see changes.
 */
using TORVOVO.DataPipeline.App.Mvvm;
namespace TORVOVO.DataPipeline.App.DataMapping
{
    public class MappedPairViewModel : ViewModel
    {
        private DataColumnViewModel _columnViewModel;
        private string _templateFieldName;

        public string TemplateFieldName
        {
            get { return _templateFieldName; }
            set
            {
                SetProperty(ref _templateFieldName, value);
            }
        }

        public DataColumnViewModel DataColumn
        {
            get { return _columnViewModel; }
            set
            {
                SetProperty(ref _columnViewModel, value);
            }
        }
    }
}
