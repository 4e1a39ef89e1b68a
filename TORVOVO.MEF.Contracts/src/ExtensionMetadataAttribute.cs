using System;
using System.ComponentModel.Composition;

namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// The metadata attribute decorating all TORVOVO extensions.
    /// </summary>
    [MetadataAttribute]
    public class ExtensionMetadataAttribute : Attribute, IMefExtensionMetadata
    {
        #region IExtensionMetadata Members

        /// <summary>
        /// The extension id metadata
        /// </summary>
        public string ExtensionId
        {
            // MEF reads this setter-backed value as export metadata under the key "ExtensionId",
            // matching the metadata interface's property name.
            get; set;
        }

        #endregion
    }
}
