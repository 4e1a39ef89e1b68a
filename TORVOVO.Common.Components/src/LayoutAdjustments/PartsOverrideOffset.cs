/*
 * Loads per-part layout offsets from an XML file into PartOffsets. The constructor only stores the
 * path; Load reads it, and each "Part" child of the root becomes one PartOffset with its PartName
 * text and, when present, WithRotation and WithoutRotation offsets read from the OffsetX and
 * OffsetY attributes of an Offset element. For example,
 * <Part><PartName>A</PartName><WithRotation><Offset OffsetX="3"
 * OffsetY="-2"/></WithRotation></Part> gives part "A" with WithRotation (3, -2) and a null
 * WithoutRotation.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace LayoutAdjustments
{
    public class PartsOverrideOffset
    {
        private string _pathToLayoutAdjustmentXml;
        #region Public Properties
        /// <summary>
        /// Load only appends to this list, so calling it twice lists each part twice.
        /// </summary>
        public List<PartOffset> PartOffsets { get; set; } = new List<PartOffset>();
        #endregion Public Properties

        public PartsOverrideOffset(string layoutAdjustmentXml)
        {
            _pathToLayoutAdjustmentXml = layoutAdjustmentXml;
        }

        public void Load()
        {
            var xmlDoc = new XmlDocument();

            // Errors from reading or parsing the file are not caught here; they pass to the
            // caller.
            xmlDoc.Load(_pathToLayoutAdjustmentXml);

            var root = xmlDoc.DocumentElement;

            if (root != null)
            {
                foreach (XmlNode parts in root.ChildNodes)
                {
                    // Child elements with any other name are skipped.
                    if (parts.Name == "Part")
                    {
                        // A Part with no PartName element fails here with a null reference,
                        // because its text is read without a check.
                        var PartOffset = new PartOffset()
                        {
                            PartName = parts["PartName"].InnerText
                        };

                        var withRotationNode = parts["WithRotation"];

                        if (withRotationNode != null)
                        {
                            var offsetWithRotationNode = withRotationNode["Offset"];

                            if (offsetWithRotationNode != null)
                            {
                                // Both attributes must be present and must parse as integers under
                                // the current culture, or Int32.Parse or the attribute lookup
                                // throws.
                                PartOffset.WithRotation = new Offset()
                                {
                                    OffsetX = Int32.Parse(offsetWithRotationNode.Attributes["OffsetX"].Value),
                                    OffsetY = Int32.Parse(offsetWithRotationNode.Attributes["OffsetY"].Value)
                                };
                            }
                        }

                        var withoutRotationNode = parts["WithoutRotation"];

                        if (withoutRotationNode != null)
                        {
                            var offsetWithRotationNode = withoutRotationNode["Offset"];

                            if (offsetWithRotationNode != null)
                            {
                                PartOffset.WithoutRotation = new Offset()
                                {
                                    OffsetX = Int32.Parse(offsetWithRotationNode.Attributes["OffsetX"].Value),
                                    OffsetY = Int32.Parse(offsetWithRotationNode.Attributes["OffsetY"].Value)
                                };
                            }
                        }

                        // A part is added even when it has neither offset, leaving both properties
                        // null.
                        PartOffsets.Add(PartOffset);
                    }
                }
            }
        }
    }
}
