/*
 * Represents one template override file listed by a parent EditMappingsViewModel, holding its
 * path, display name, mappings and, when available, a loaded label design. Setting the path
 * converts it with MappedDriveHelper.MapToUNC and, on change, deserializes the file, reports it to
 * the parent and builds a LabelDesignFile when the headers carry part info. The delete command
 * removes the entry whose name matches its parameter from the parent's TemplateOverrideModels
 * collection.
 */
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace TORVOVO.DataPipeline.App.DataMapping
{

    public class TemplateOverrideViewModel : BindableBase, INotifyCollectionChanged
    {
        private string _templateOverrideFilePath;
        private string _templateOverrideFileName;
        /// <summary>
        /// Set only by the three-argument constructor; loading a file and deleting an entry both go
        /// through it.
        /// </summary>
        private EditMappingsViewModel _parentViewModel;
        private LabelDesignFile _labelFile;

        public ICommand DeleteTemplateOverrideItemCommand { get; private set; }

        /// <summary>
        /// The parameter must be a string file name; any other value is ignored, and names are
        /// compared with case-sensitive ordinal string.Equals.
        /// </summary>
        private void DeleteTemplateFileFromOverrideList(object removeFilePath)
        {
            var strToRemove = removeFilePath as string;
            if (strToRemove == null)
                return;

            string toRemove = null;

            foreach (var templateModel in _parentViewModel.TemplateOverrideModels)
            {
                if (string.Equals(templateModel.TemplateOverrideFileName, strToRemove))
                {
                    toRemove = strToRemove;
                    break;
                }
            }

            // Only the first model with a matching name is removed, even if several share that
            // name.
            if (toRemove != null)
            {
                _parentViewModel.TemplateOverrideModels.Remove(
                    _parentViewModel.TemplateOverrideModels.FirstOrDefault(
                        x => string.Equals(x.TemplateOverrideFileName, toRemove)));

                RaisePropertyChanged("TemplateOverrideModels");
            }
        }

        public LabelDesignFile LabelFile
        {
            get
            {
                return _labelFile;
            }
            set
            {
                _labelFile = value;
            }
        }

        public string TemplateOverrideFilePath
        {
            get
            {
                return _templateOverrideFilePath;
            }
            set
            {
                // The value is converted before the comparison, so the converted form is what gets
                // compared, stored and loaded.
                value = MappedDriveHelper.MapToUNC(value);
                if (_templateOverrideFilePath != value)
                {
                    _templateOverrideFilePath = value;
                    // Loading runs before the change notification; if it throws, the new path is
                    // already stored and no notification is raised.
                    LoadLabelFile(value);
                    RaisePropertyChanged("TemplateOverrideFilePath");
                }
            }
        }

        public string TemplateOverrideFileName
        {
            get
            {
                return _templateOverrideFileName;
            }
            set
            {
                if (_templateOverrideFilePath != value)
                {
                    _templateOverrideFileName = value;
                    RaisePropertyChanged("TemplateOverrideFileName");
                }
            }
        }

        public void LoadLabelFile(string filePath)
        {
            // A missing file or a null path returns without changing anything.
            if (!File.Exists(filePath))
                return;

            using (var stream = File.OpenRead(filePath))
            {
                UdfSerializer serializer = new UdfSerializer();
                Design templateFile;
                Dictionary<string, string> templateHeaders;

                // EndOfStreamException and InvalidFileFormatException are rethrown as an
                // ArgumentException with a resource message and the original as inner exception;
                // other exceptions pass through unchanged.
                try
                {
                    templateFile = serializer.Deserialize(stream, out templateHeaders);
                }
                catch (Exception ex) when (ex is EndOfStreamException || ex is InvalidFileFormatException)
                {
                    throw new ArgumentException(Properties.Resources.ErrorMessageBadTemplateFile, ex);
                }

                // The parent is told about every design that deserializes, whether or not it has
                // part info.
                _parentViewModel.SendTemplateCombinedFieldsInfoToGA(templateFile);
                _parentViewModel.ResetCounterIfCounterInTemplateXmlNotExists(templateFile);
                // LabelFile is filled only when the headers contain a PartInfo entry; otherwise it
                // keeps its previous value, which may be null.
                if (templateHeaders != null && templateHeaders.ContainsKey("PartInfo"))
                {
                    try
                    {
                        LabelPartInfo partInfo = LabelPartInfo.CreateFromBasicData(templateHeaders["PartInfo"]);
                        if (partInfo != null)
                        {
                            var analytics = BWServiceLocator.Current.GetAnalyticsService();
                            analytics?.TrackEvent("Template. Label Part used", partInfo.Name, null);

                            // The stored design is a clone made with Clone(true), and an existing
                            // LabelFile object is reused rather than replaced.
                            Design newDesign = (Design)templateFile.Clone(true);
                            if (LabelFile == null)
                                LabelFile = new LabelDesignFile(false);
                            LabelFile.FilePath = filePath;
                            LabelFile.UDFDesign = newDesign;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures while reading part info are logged and not rethrown, so a bad
                        // header does not fail the load.
                        BWServiceLocator.Current.GetLogger<TemplateOverrideViewModel>()?.Error("Exception thrown when getting partInfo from header data", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Public field rather than a property, created empty for each instance.
        /// </summary>
        public ObservableCollection<MappedPairViewModel> Mappings = new ObservableCollection<MappedPairViewModel>();

        /// <summary>
        /// Only the delete command is set up here; no parent, path or name is assigned.
        /// </summary>
        public TemplateOverrideViewModel()
        {
            DeleteTemplateOverrideItemCommand = new RelayCommand(obj => DeleteTemplateFileFromOverrideList(obj));
        }
        
        public TemplateOverrideViewModel(string templateOverrideFilePath, string templateOverrideFileName, EditMappingsViewModel parent)
        {
            DeleteTemplateOverrideItemCommand = new RelayCommand(obj => DeleteTemplateFileFromOverrideList(obj));
            // The parent is assigned before the path because the path setter loads the file and
            // calls back into the parent.
            _parentViewModel = parent;
            TemplateOverrideFilePath = templateOverrideFilePath;
            TemplateOverrideFileName = templateOverrideFileName;
        }

        /// <summary>
        /// Subscribing or unsubscribing stores no handler; both only raise change notifications for
        /// the file name and path, and the event itself is never raised.
        /// </summary>
        event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
        {
            add
            {
                RaisePropertyChanged("TemplateOverrideFileName");
                RaisePropertyChanged("TemplateOverrideFilePath");
            }
            remove
            {
                RaisePropertyChanged("TemplateOverrideFileName");
                RaisePropertyChanged("TemplateOverrideFilePath");
            }
        }
    }

}
