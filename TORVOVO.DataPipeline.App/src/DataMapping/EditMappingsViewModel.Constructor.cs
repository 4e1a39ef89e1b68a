using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PrintEngine.LabelEditor;
using TORVOVO.Common.Components;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.Presentation;
using LabelDesignFile = TORVOVO.Common.Components.LabelDesignFile;
using CounterInTemplateXML = TORVOVO.Common.Components.CounterInTemplateXML;
using Resources = TORVOVO.DataPipeline.App.Properties.Resources;

namespace TORVOVO.DataPipeline.App.DataMapping
{
	public partial class EditMappingsViewModel : ViewModel, IDragSourceController
	{
		/// <summary>
		/// Opens the mapping editor on a channel configuration: the commands, the delimiter choices and
		/// the template preview are set up, then the saved sample file, template and mappings are
		/// loaded when the dialog shows the preview. A sample file passed in then replaces the saved one and is read.
		/// </summary>
		public EditMappingsViewModel(ChannelConfigExDto config, bool enableTemplateOverrideByRow, string sampleFileFullPath, bool isIPAddressRoute, TemplateOverrideMode templateOverrideMode, DefaultTemplateSelectionMode defaultTemplateSelectionMode)
		{
			_config = config;
			_enableTemplateOverrideByRow = enableTemplateOverrideByRow;
			_isIPAddressRoute = isIPAddressRoute;
			_templateOverrideMode = templateOverrideMode;
			_defaultTemplateSelectionMode = defaultTemplateSelectionMode;
			_countersCommonDataFolderPath = CounterInTemplateXML.ProgramDataCommonDataFolderPath;
			SharedState = new Dictionary<string, object>();

			_saveCommand = new Lazy<DelegateCommand<IModalDialogContent>>(CreateSaveChangesCommand);
			_cancelCommand = new Lazy<DelegateCommand<IModalDialogContent>>(CreateDiscardChangesCommand);
			_browseCommand = new Lazy<DelegateCommand>(CreateBrowseForSampleFileCommand);
			_browseTemplateCommand = new Lazy<DelegateCommand>(CreateBrowseForTemplateFileCommand);
			_addTemplateFileToOverrideListCommand = new Lazy<DelegateCommand>(CreateAddTemplateFileToOverrideListCommand);
			_refreshFileCommand = new Lazy<DelegateCommand>(CreateRefreshSelectedFileCommand);
			_deleteDataCommand = new Lazy<DelegateCommand>(CreateDeleteSampleFileCommand);
			_deleteTemplateCommand = new Lazy<DelegateCommand>(CreateDeleteTemplateFileCommand);
			_readSampleFileCommand = new Lazy<DelegateCommand<IModalDialogContent>>(CreateReadSampleFileCommand);
			_readTemplateFileCommand = new Lazy<DelegateCommand<IModalDialogContent>>(CreateReadTemplateFileCommand);
			_mapAllFieldsCommand = new Lazy<DelegateCommand>(CreateMapAllFieldsCommand);
			_clearAllMappedFieldsCommand = new Lazy<DelegateCommand>(CreateClearAllMappedFieldsCommand);
			ControlVariablesCommand = new DelegateCommand<object>(OnControlVariablesSelect);
			DataModelDelimiterSelectionCommand = new DelegateCommand<object>(OnDelimiterSelectionChanged);

			_dataColumns = new ObservableCollection<DataColumnViewModel>();
			_mappings = new ObservableCollection<MappedPairViewModel>();
			_controlVariableMappings = new ObservableCollection<MappedPairViewModel>();
			_isColumnMapped = new ObservableCollection<bool?>();
			_cachedBarcodeTemplates = new List<KeyValuePair<string, string>>();
			Results = new EditMappingsResult();
			_labelPartNumbers = new HashSet<string>();
			_templateOverrideViewModels = new ObservableCollection<TemplateOverrideViewModel>();
			_templateOverrideViewModels.CollectionChanged += TemplateOverrideViewModels_CollectionChanged;
			_ePlanSampleCategories = PopulateEPlanSampleCategories();

			// The custom entry takes any delimiter other than these three; the first one is the default.
			_customDelimeter = new DataDelimiterCustomViewModel(this, Resources.EditMappingsOtherDelimiterText);
			DelimitTypes = new List<DataDelimiterViewModel>
			{
				new DataDelimiterStaticViewModel(this, Resources.EditMappingsCommaDelimiterText, ","),
				new DataDelimiterStaticViewModel(this, Resources.EditMappingsTabDelimiterText, "\t"),
				new DataDelimiterStaticViewModel(this, Resources.EditMappingsSemicolonDelimiterText, ";"),
				_customDelimeter,
			};
			_selectedDelimitType = DelimitTypes.First();

			_labelFile = new LabelDesignFile();
			TemplatePreviewEditor = new EditorControl();
			_dragAndDropVisualHelper = new DragDropEditorSurfaceVisualHelper(TemplatePreviewEditor, true, OnDragDrop);
			// The zoom buttons step the preview by 5 within the surface's limits; each zoom change
			// (from them, the slider or zoom-to-fit) re-enables or disables them.
			var zoomOut = new DelegateCommand(ZoomOutExecute, CanZoomOut);
			var zoomIn = new DelegateCommand(ZoomInExecute, CanZoomIn);
			ZoomOutCommand = zoomOut;
			ZoomInCommand = zoomIn;
			TemplatePreviewEditor.EditorSurface.ZoomFactorChanged += (s, e) => { zoomOut.RaiseCanExecuteChanged(); zoomIn.RaiseCanExecuteChanged(); };

			// The saved configuration is restored once, when the preview editor is first laid out
			// in the dialog: its surface realizes a template's labels only after a first measure,
			// as when a template is picked there.
			RoutedEventHandler restore = null;
			restore = (sender, e) =>
			{
				TemplatePreviewEditor.Loaded -= restore;
				LoadFromConfig(config);

				if (!string.IsNullOrEmpty(sampleFileFullPath))
				{
					SampleFileFullPath = sampleFileFullPath;
					OnReadSampleFile(null);
				}
			};
			TemplatePreviewEditor.Loaded += restore;
		}
	}
}
