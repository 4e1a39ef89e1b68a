using System;
using System.Collections.Generic;
using System.Windows;
using PrintEngine.LabelEditor;
using PrintEngine.LabelProperties;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// The state data passed from TORVOVO to the extension
    /// (for instance during Drag and Drop).
    /// </summary>
    public class EditorStateDto
    {
        /// <summary>
        /// Defaults to true, unlike an auto-property bool, so a newly created DTO allows updating
        /// labels to UDF unless it is cleared.
        /// </summary>
        private bool _canUpdateLabelsToUdf = true;
        /// <summary>
        /// Constructor for initializing members
        /// </summary>
        public EditorStateDto()
        {
            // Created here so SetByKey and GetByKey work on a new instance; assigning null to the
            // property later makes both of them throw.
            ApplicationSpecificInfo = new Dictionary<string, object>();
        }

        /// <summary>
        /// The ids of the entities currently selected in the design
        /// </summary>
        public IEnumerable<Guid> SelectedEntityIds
        {
            get; set;
        }

        /// <summary>
        /// If a drop has occured, this is where the drop point is at
        /// </summary>
        public Point? DropPoint
        {
            get; set;
        }

        /// <summary>
        /// The index of the current selected region in design
        /// </summary>
        public int SelectedRegionIndex
        {
            get; set;
        }

        /// <summary>
        /// Carries current user selection of Default Properties
        /// </summary>
        public DefaultProperties CurrentEditorProperties { get; set; }

        /// <summary>
        /// The copresponding surface numbers for the design (most will j ust be one in the list)
        /// </summary>
        public IEnumerable<int> LabelSurfaceNumbers { get; set; }

        /// <summary>
        /// Optional parameter used when the drop was occuring on top of a specific entity
        /// </summary>
        public bool? IsDroppingOnEntity { get; set; }

        /// <summary>
        /// true, means editor user is in a special mode where a template is being consumed
        /// </summary>
        public bool IsConsumingTemplate { get; set; }

        /// <summary>
        /// carries an array of supported Barcode Types for this design
        /// </summary>
        public BarcodeType[] SupportedBarcodeTypes { get; set; }

        /// <summary>
        /// The maximum number of labels supported
        /// </summary>
        public int MaximumLabelsSupported { get; set; }

        /// <summary>
        /// Detailed information about the particular label editor
        /// </summary>
        public LabelPartInfo EditorPartInfo { get; set; }

        /// <summary>
        /// Reference of current editor
        /// </summary>
        public EditorControl EditorControl { get; set; }

        //LineNumber, CurrentRotation are used by Gun barcode overlay editor
        public int LineNumber { get; set; }

        /// <summary>
        /// With no comment of its own here, the meaning of this flag comes only from how the code
        /// that sets it uses it.
        /// </summary>
        public bool IsLineMode { get; set; }

        public double Rotation { get; set; }

        /// <summary>
        /// True if user can update UDF labels to UDF
        /// </summary>
        public bool CanUpdateLabelsToUdf 
        {
            get
            {
                return _canUpdateLabelsToUdf;
            }
            set
            {
                _canUpdateLabelsToUdf = value;
            }
        }

        /// <summary>
        /// True if Combine Fields icon should be hidden
        /// </summary>
        public bool IsCombineFieldsHidden { get; set; }

        /// <summary>
        /// True if label pattern option is unavailable
        /// </summary>
        public bool IsLabelPatternHidden { get; set; }

        /// <summary>
        /// Max length suppported in mm
        /// </summary>
        public double MaximumLengthSupported { get; set; }

        /// <summary>
        /// True if we need to keep the current Label Quantity
        /// </summary>
        public bool IsKeepingCurrentLabelQuantity { get; set; }

        /// <summary>
        /// True if parent application is a FreeApp
        /// </summary>
        public bool IsParentAppFreeApp { get; set; }

        /// <summary>
        /// A collection of data that each extension can interpret differently.
        /// </summary>
        public Dictionary<string, object> ApplicationSpecificInfo { get; set; }

        /// <summary>
        ///     This property is used by the LLS Sequence configuration extension tool bar item to store whether 'Blank out duplicates' or
        ///     'Skip duplicates' is selected.
        /// </summary>
        public string SequenceTypeSelected
        {
            // Stored in ApplicationSpecificInfo rather than a field, so the value travels with the
            // dictionary and is visible to code that reads only the dictionary.
            get
            {
                // Returns null when the key is absent; the cast throws if another writer stored a
                // non-string value under this key.
                return (string)this.GetByKey(nameof(this.SequenceTypeSelected));
            }

            set
            {
                // The key is the property name, so renaming the property orphans values stored
                // under the old name.
                this.SetByKey(nameof(this.SequenceTypeSelected), value);
            }
        }

        /// <summary>
        /// A helper method to pack entries into the ApplicationSpecificInfo dictionary
        /// </summary>
        /// <param name="key">the key for the dictionary</param>
        /// <param name="value">the value to pack for that key</param>
        protected void SetByKey(string key, object value)
        {
            // Overwrites an existing entry instead of calling Add, which would throw on a
            // duplicate key.
            if (this.ApplicationSpecificInfo.ContainsKey(key))
            {
                this.ApplicationSpecificInfo[key] = value;
            }
            else
            {
                this.ApplicationSpecificInfo.Add(key, value);
            }
        }

        /// <summary>
        /// A helper method to retreive entries from the ApplicationSpecificInfo dictionary
        /// </summary>
        /// <param name="key">the key for the dictionary</param>
        /// <returns></returns>
        protected object GetByKey(string key)
        {
            object returnValue;
            // A missing key yields null, so a stored null and an absent entry cannot be told
            // apart.
            if (this.ApplicationSpecificInfo.ContainsKey(key))
            {
                returnValue = this.ApplicationSpecificInfo[key];
            }
            else
            {
                returnValue = null;
            }
            return returnValue;
        }
    }
}
