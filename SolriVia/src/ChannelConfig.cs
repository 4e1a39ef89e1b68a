using System;
using System.IO;
using TORVOVO.CommonData;
using SimpleChannels;

namespace SolriVia
{
    /// <summary>
    /// Configuration for a channel to use to print
    /// </summary>
    public class ChannelConfig : ChannelConfigBase, ICloneable
    {
        /// <summary>
        /// Create a new channel config instance
        /// </summary>
        /// <param name="xmlTag">The tag used to store channel configurations in the XML settings file</param>
        public ChannelConfig(string xmlTag)
        {
            this.XmlTagName = xmlTag;

            this.IsPartiallyConfigured = false;
            // Stays false until the channel has been configured at least once, so the print driver
            // is not set up before then.
            base.HasEverStarted = false; //Different than active - Purpose is to not configure print driver until the add-in has actually been configured
            base.IsActive = false;
            base.IsEnabled = false;
            base.ChannelName = string.Empty;
            base.ChannelGuid = Guid.Empty;
            this.PrinterName = string.Empty;
            this.ReverseOrder = false;
            this.SeparatorAtStart = false;
            this.SeparatorAtEnd = false;
            this.VerifyInstalledPart = false;
            this.ShouldGenerateReprints = false;
            // Null means the printer's own default is used instead of an explicit choice.
            this.PrinterDuplicateData = default;
            this.PrinterSide2Reverse = default;

            this.WatchFolderPath = String.Empty;
            this.InternalWorkFolderPath = String.Empty;
            this.ErrorFolderPath = String.Empty;
            this.SuccessFolderPath = String.Empty;
            this.InputSampleFile = String.Empty;
            this.InputSamplePath = String.Empty;
            this.TemplatePath = String.Empty;
            this.TemplateFile = String.Empty;
            this.TemplateColumnName = String.Empty;
            this.IPAddress = String.Empty;
            this.PortNumber = String.Empty;
            this.EPlanSampleCategory = EPlanSampleCategory.None;
            this.SelectedDefinitionOption = DefinitionOption.None;
            this.UseSelectedTemplateList = false;

            // Default sub-objects are created here so Clone can deep-copy AdapterSettings and
            // FieldMap without a null check.
            this.AdapterSettings = new TextDelimitedAdapterSettings();
            this.ExcelAdapterSettings = new AdvancedExcelDataReaderAdapter();
            this.FieldMap = new DataMapping.FieldMap();
            this.TemplateOverrideFieldMaps = new DataMapping.TemplateOverrideFieldMaps();
        }

        #region Properties



        /// <summary>
        /// Gets the tag to use when storing this object in the XML settings
        /// </summary>
        public string XmlTagName { get; private set; }

        /// <summary>
        /// Gets or sets the path where input data files are loaded from
        /// </summary>
        public string WatchFolderPath { get; set; }

        /// <summary>
        /// Gets or sets the filter for watched input files
        /// </summary>
        public string WatchFileFilter { get; set; }

        /// <summary>
        /// Gets or sets the path where data files are moved before processing
        /// </summary>
        public string InternalWorkFolderPath { get; set; }

        /// <summary>
        /// Gets or sets the path where data files are moved when an error occurs
        /// </summary>
        public string ErrorFolderPath { get; set; }

        /// <summary>
        /// gets or sets the path where data files are moved when successfully printed.
        /// </summary>
        public string SuccessFolderPath { get; set; }

        /// <summary>
        /// Gets the full path to the sample input file
        /// </summary>
        public string InputSampleFullPath => Path.Combine(this.InputSamplePath, this.InputSampleFile);

        /// <summary>
        /// Gets or sets the name of the file to attempt to read to gather column field names
        /// </summary>
        public string InputSampleFile { get; set; }

        /// <summary>
        /// Gets or sets the path where the sample input file for attempting to determine field names is located
        /// </summary>
        public string InputSamplePath { get; set; }

        /// <summary>
        /// Gets the full path to the concatenated template file and template name
        /// </summary>
        public string TemplateFullPath => Path.Combine(this.TemplatePath, this.TemplateFile);

        /// <summary>
        /// Gets or sets the path to the template to load data into.  If folders are 
        /// embedded in the input file, the template path is a prefix for the embedded
        /// path.  Otherwise, the template path is the starting point for templates.
        /// </summary>
        public string TemplatePath { get; set; }

        /// <summary>
        /// Gets or sets the name of the template to load
        /// </summary>
        public string TemplateFile { get; set; }

        /// <summary>
        /// Gets or sets the name of the field that should contain the template name
        /// or any embedded path containing the template name when applying data to the
        /// template.
        /// </summary>
        public string TemplateColumnName { get; set; }

        /// <summary>
        /// True to use a list of selected templates when there is not a 'TemplateColumn' in the input file
        /// </summary>
        public bool UseSelectedTemplateList { get; set; }

        /// <summary>
        /// Gets or sets the name of the printer to print the templates to
        /// </summary>
        public string PrinterName { get; set; }

        /// <summary>
        /// Gets or sets the friendly name of the printer to print templates to.
        /// </summary>
        public string PrinterFriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the name of the field that should contain printer information when
        /// printing templates.
        /// </summary>
        public string PrinterColumnName { get; set; }

        /// <summary>
        /// True to tell the printer to duplicate data on both sides of a label
        /// 'null', DuplexSupported=True, selects the default Printer Prop: 'Both sides of label identical'
        /// </summary>
        public bool? PrinterDuplicateData { get; set; }

        /// <summary>
        /// True to tell the printer to reverse order for printing
        /// </summary>
        public bool? PrinterSide2Reverse { get; set; }

        /// <summary>
        /// True to reverse the order of records in the input queue before printing
        /// </summary>
        public bool ReverseOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to print a "Start of sequence" labelset with global infoblock before printing actual sequence.
        /// </summary>
        public bool SeparatorAtStart { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether if a "End of sequence" labelset with global infoblock should be printed after all of the actual sequence has been printed.
        /// </summary>
        public bool SeparatorAtEnd { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parts need to be verified
        /// </summary>
        public bool VerifyInstalledPart { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether reprints have to be created or not
        /// </summary>
        public bool ShouldGenerateReprints { get; set; }

        /// <summary>
        /// Gets or sets the default number of copies of each template to print.  
        /// If there is no value here and no LabelCountColumnName designated, the label is not printed
        /// </summary>
        public int DefaultLabelCount { get; set; }

        /// <summary>
        /// Gets or sets the column name to use when retrieving the number of copies of 
        /// each template to create.  Use 0 to both designate that 
        /// a count should be retrieved from the column and to set a default value of 0
        /// </summary>
        public string LabelCountColumnName { get; set; }

        /// <summary>
        /// Gets or sets the string version of the IP address to connect a websocket client to 
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the string version of the port number to connect a websocket client to
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// Gets or sets the category of sample input file to set up mappings from SyranexCentric
        /// </summary>
        public EPlanSampleCategory EPlanSampleCategory { get; set; }

        /// <summary>
        /// Gets or sets the selected defintionOption for SyranexCentric printing.
        /// </summary>
        public DefinitionOption SelectedDefinitionOption { get; set; }

        /// <summary>
        /// Gets or sets the list of field mappings to use when retrieving default values
        /// and destination paths for those values
        /// </summary>
        public DataMapping.FieldMap FieldMap { get; set; }

        /// <summary>
        /// Gets or sets a list of field maps for a given template path.
        /// </summary>
        public SolriVia.DataMapping.TemplateOverrideFieldMaps TemplateOverrideFieldMaps { get; set; }

        /// <summary>
        /// Gets or sets the settings for a text-delimited file reader adapter
        /// </summary>
        public TextDelimitedAdapterSettings AdapterSettings { get; set; }

        /// <summary>
        /// Gets or sets the settings for an Excel file reader adapter
        /// </summary>
        public AdvancedExcelDataReaderAdapter ExcelAdapterSettings { get; set; }

        /// <summary>
        /// Gets or sets the path to the converter
        /// </summary>
        public string ConverterPath { get; set; }

        /// <summary>
        /// Gets or sets the converter file
        /// </summary>
        public string ConverterFile { get; set; }

        /// <summary>
        /// Gets or sets the converter file arguments
        /// </summary>
        public string ConverterArguments { get; set; }

        #endregion Properties

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Clone a new ChannelConfig object from an existing ChannelConfig object
        /// </summary>
        /// <returns>The cloned object</returns>
        public ChannelConfig Clone()
        {
            // MemberwiseClone shares reference members. AdapterSettings, FieldMap and
            // TemplateOverrideFieldMaps get their own copies, but ExcelAdapterSettings is still
            // shared with the source.
            ChannelConfig clone = (ChannelConfig)this.MemberwiseClone();
            clone.AdapterSettings = this.AdapterSettings.Clone();
            clone.FieldMap = this.FieldMap.Clone();

            // TemplateOverrideFieldMaps can be set to null after construction, so it is checked
            // before cloning.
            if (this.TemplateOverrideFieldMaps != null)
            {
                clone.TemplateOverrideFieldMaps = this.TemplateOverrideFieldMaps.Clone();
            }

            return clone;
        }
    }
}
