using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.Presentation;

namespace TORVOVO.DataPipeline.App.DataMapping
{
	public partial class EditMappingsViewModel : ViewModel, IDragSourceController
	{
	}
}
