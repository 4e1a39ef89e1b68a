/*
 * Holds one channel's settings: identity and run-state flags, printer and ordering options,
 * default template, sample and printer choices with their column names, a network endpoint, field
 * mappings and the watch-folder inlet. The constructor replaces null strings with empty ones and
 * creates empty field map, override and message collections, leaving InletConfig null. Clone makes
 * an independent copy: MemberwiseClone copies value members and string references, then each
 * mutable reference member is replaced by its own clone. TemplateOverrideFieldMapsDto keys a
 * separate FieldMapDto by template name and clones each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolriVia.Config
{
    public class ChannelConfigDto : ICloneable
    {
        public String ChannelName { get; set; }
        public uint ChannelId { get; set; }
        public Guid ChannelGuid { get; set; }
        public Boolean IsPartiallyConfigured { get; set; }
        public Boolean HasEverStarted { get; set; }
        public Boolean IsEnabled { get; set; }
        public Boolean IsActive { get; set; }

        /// <summary>
        /// Null when not chosen; the constructor leaves both nullable printer flags null.
        /// </summary>
        public Boolean? PrinterDuplicateData { get; set; }

        public Boolean? PrinterSide2Reverse { get; set; }

        public Boolean ReverseOrder { get; set; }

        public Boolean SeparatorAtStart { get; set; }

        public Boolean SeparatorAtEnd { get; set; }

        public Boolean VerifyInstalledPart { get; set; }

        public Boolean ShouldGenerateReprints { get; set; }

        public String InternalWorkFolderPath { get; set; }

        public String DefaultInputSampleFile { get; set; }

        public String DefaultInputSamplePath { get; set; }

        public String DefaultTemplatePath { get; set; }

        public String DefaultTemplateFile { get; set; }

        public String TemplateColumnName { get; set; }

        public Boolean UseSelectedTemplateList { get; set; }

        public String DefaultPrinterName { get; set; }

        public String PrinterColumnName { get; set; }

        /// <summary>
        /// The constructor does not set this, so a new channel starts at 0 labels.
        /// </summary>
        public int DefaultLabelCount { get; set; }

        public String LabelCountColumnName { get; set; }

        public String IPAddress { get; set; }

        public String PortNumber { get; set; }

        public EPlanSampleCategory EPlanSampleCategory { get; set; }

        public DefinitionOption SelectedDefinitionOption { get; set; }

        public FieldMapDto FieldMap { get; set; }

        public TemplateOverrideFieldMapsDto TemplateOverrideFieldMaps { get; set; }

        /// <summary>
        /// Not created by the constructor, so it stays null until assigned; Clone keeps null as
        /// null.
        /// </summary>
        public WatchFolderFileInletConfigDto InletConfig { get; set; }

        public ConfigMessagesDto ConfigMessages { get; set; }


        #region Constructors
        /// <summary>
        /// Members not set here keep their defaults: ChannelId is 0 and every non-nullable Boolean
        /// is false.
        /// </summary>
        public ChannelConfigDto()
        {
            ChannelName = String.Empty;
            ChannelGuid = Guid.Empty;
            InternalWorkFolderPath = String.Empty;
            DefaultInputSampleFile = String.Empty;
            DefaultInputSamplePath = String.Empty;
            DefaultTemplatePath = String.Empty;
            DefaultTemplateFile = String.Empty;
            DefaultPrinterName = String.Empty;
            PrinterColumnName = string.Empty;
            LabelCountColumnName = string.Empty;
            TemplateColumnName = string.Empty;
            IPAddress = String.Empty;
            PortNumber = String.Empty;
            EPlanSampleCategory = EPlanSampleCategory.None;
            SelectedDefinitionOption = DefinitionOption.None;
            FieldMap = new FieldMapDto();
            TemplateOverrideFieldMaps = new TemplateOverrideFieldMapsDto();
            ConfigMessages = new ConfigMessagesDto();
            ShouldGenerateReprints = false;
        }
        #endregion

        #region ICloneable Pattern
        object ICloneable.Clone()
        {
            return Clone();
        }

        public ChannelConfigDto Clone()
        {
            // After this copy the clone still shares the source's field map, overrides, messages
            // and inlet objects, so the lines below replace them.
            var clone = (ChannelConfigDto)MemberwiseClone();
            //Because clone is a shallow copy
            //We need to make sure we clone all reference types when we clone
            //Make sure we clone/deep copy each field that is a reference type
            clone.InletConfig = (WatchFolderFileInletConfigDto)InletConfig?.Clone();
            // No null check here: FieldMap, TemplateOverrideFieldMaps and ConfigMessages must be
            // non-null, as the constructor makes them, or Clone throws NullReferenceException.
            clone.FieldMap = FieldMap.Clone();
            clone.TemplateOverrideFieldMaps = TemplateOverrideFieldMaps.Clone();
            clone.ConfigMessages = ConfigMessages.Clone();
            return clone;
        }
        #endregion


    }
    /// <summary>
    /// Wraps a public, replaceable dictionary from template name to that template's FieldMapDto.
    /// </summary>
    public class TemplateOverrideFieldMapsDto : ICloneable
    {
        /// <summary>
        /// The TemplateOverrideMappings dictionary key is the name of the template 
        /// and the FieldMap is the mapping of fields from sample columns to template variables.
        /// </summary>
        public Dictionary<string, FieldMapDto> TemplateOverrideMappings = new Dictionary<string, FieldMapDto>();

        internal TemplateOverrideFieldMapsDto Clone()
        {
            var clone = new TemplateOverrideFieldMapsDto();
            var overrideMappings = new Dictionary<string, FieldMapDto>();
            // A null dictionary yields a clone holding its own fresh empty dictionary rather than
            // null.
            if (TemplateOverrideMappings != null)
            {
                foreach (var item in TemplateOverrideMappings)
                {
                    // Keys are immutable strings and are shared; each FieldMapDto is copied, so a
                    // null value throws here.
                    overrideMappings.Add(item.Key, item.Value.Clone());
                }
                clone.TemplateOverrideMappings = overrideMappings;
            }
            
            return clone;
        }

        /// <summary>
        /// Returns the total number of field overrides that we have for all templates
        /// </summary>
        public int Count()
        {
            // Sums the bindings of every template, e.g. maps of 3 and 2 bindings give 5; Any
            // counts templates instead, so one template with an empty map makes Any true while
            // Count is 0.
            int totalCount = 0;
            foreach(var pair in TemplateOverrideMappings)
            {
                totalCount += pair.Value.Count();
            }
            return totalCount;
        }
    
        /// <summary>
        /// Checks that we have any overrides in the list
        /// </summary>
        public bool Any()
        {
            //FieldMapDto inherits from List<BindingDto>
            return TemplateOverrideMappings.Any();
        }
    
        public void Add(string key, FieldMapDto value)
        {
            // Dictionary.Add throws ArgumentException when the template name is already present.
            TemplateOverrideMappings.Add(key, value);
        }

        public void Clear()
        {
            TemplateOverrideMappings.Clear();
        }

        /// <summary>
        /// Exposes the internal Clone to callers outside the assembly through ICloneable.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
