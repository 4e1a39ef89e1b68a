/*
 * Saves and restores counter current values as one XML file per counter data scheme. SaveToDisk
 * writes a "Serialization-Scheme" root with the print time and scheme id, then lets
 * UdfDataSchemeXML fill a "DataScheme" child. LoadFromFile reads a file back through ParseFromXml,
 * which hands the counter list to UdfDataSchemeXML.LoadFromXml. UpdateCountersFromXML and
 * UpdateCountersInTemplate look up one file per counter scheme of a design under a Counters folder
 * in the common application data folder, and copy the stored values onto the design's counters by
 * position.
 */
using TORVOVO.Core.Application;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;

namespace SolriVia
{
    /// <summary>
    /// One instance stands for one counter file: the print time, the scheme id and the nested
    /// scheme with its counter list.
    /// </summary>
    public class CounterInTemplateXML
    {
        #region Fields
        /// <summary>
        /// Created on the first auto-fit rich text entity in UpdateCountersInTemplate, then reused
        /// for every later auto-fit entity, whatever its type id.
        /// </summary>
        private ITextRenderer _textRenderer;
        public UdfDataSchemeXML UdfDataSchemeXML; 
        #endregion

        #region Properties
        public DateTime PrintTime { get; set; }
        public Guid CounterID { get; set; }
        #endregion

        #region Construction
        /// <summary>
        /// Used for saving: the print time is taken as now, and the nested object keeps the
        /// scheme's adapter so SaveToDisk can write its counters.
        /// </summary>
        public CounterInTemplateXML(UdfDataScheme udfDataScheme) 
        {
            PrintTime = DateTime.Now;
            CounterID = udfDataScheme.SchemeId;
            UdfDataSchemeXML = new UdfDataSchemeXML(udfDataScheme);

        }
        /// <summary>
        /// Used for loading: PrintTime and CounterID keep default values until ParseFromXml sets
        /// them, and the nested object starts with an empty Counters list that loading fills.
        /// </summary>
        public CounterInTemplateXML()
        {
            UdfDataSchemeXML = new UdfDataSchemeXML();
        }
        #endregion

        #region Saving
        public void SaveToDisk(string filePath)
        {
            // An empty string throws the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            var xmlDoc = new XmlDocument();

            // Serialize to XML.
            XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(xmlDeclaration);

            XmlElement schemeNode = xmlDoc.CreateElement("Serialization-Scheme");
            xmlDoc.AppendChild(schemeNode);

            // ParseFromXml never reads this version attribute.
            XmlAttribute xmlAttribute = xmlDoc.CreateAttribute("FileSchemaVersion");
            xmlAttribute.Value = "1.0";
            schemeNode.Attributes.Append(xmlAttribute);

            XmlElement printTime = xmlDoc.CreateElement("PrintTime");
            // Written with the current culture's date format; ParseFromXml reads it back with
            // DateTime.Parse, so saving and loading need compatible culture settings.
            printTime.InnerText = PrintTime.ToString();
            schemeNode.AppendChild(printTime);

            // The printTime variable is reused here for the CounterSchemeId element.
            printTime = xmlDoc.CreateElement("CounterSchemeId");
            printTime.InnerText = CounterID.ToString();
            schemeNode.AppendChild(printTime);

            XmlElement dataSchemeNode = xmlDoc.CreateElement("DataScheme");
            schemeNode.AppendChild(dataSchemeNode);

            // The nested element is named after its type, "UdfDataSchemeXML", which is the name
            // ParseFromXml selects under DataScheme.
            UdfDataSchemeXML.SaveToXml(xmlDoc, dataSchemeNode);

            // The writer creates or overwrites the file at filePath, and its UTF-8 encoding
            // matches the declaration added above.
            using (XmlTextWriter xmlWriter = new XmlTextWriter(filePath, Encoding.UTF8))
            {
                xmlWriter.Formatting = Formatting.Indented;
                xmlDoc.WriteTo(xmlWriter);
                xmlWriter.Flush();
            }
        } 
        #endregion

        #region Loading
        public bool LoadFromFile(string filePath)
        {
            // A missing file returns false without throwing.
            if(!File.Exists(filePath))
            {
                return false;
            }
            try 
            {
                XmlDocument xmlDoc;
                // Since the file is going to be opened and read in, then closed each time a "label stream" is added 
                // we need to differ the file open so that it is not still locked when we go to save to it again
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    xmlDoc = new XmlDocument();
                    using (XmlTextReader xmlReader = new XmlTextReader(stream))
                    {
                        // A DOCTYPE in the file makes Load throw, which the catch below turns into
                        // false; with a null resolver no external resources are fetched.
                        xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                        xmlReader.XmlResolver = null;
                        xmlDoc.Load(xmlReader);
                    }
                }

                // Parsing runs after the stream is closed, so the file is no longer held open.
                ParseFromXml(xmlDoc);
            }
            catch(Exception ex)
            {
                // Any failure while reading or parsing ends here, such as a missing PrintTime node
                // or text that is not a valid date or Guid.
                return false;
            }
            return true;
        }

        public void ParseFromXml(XmlDocument xmlDoc)
        {
            // If the root or DataScheme node is missing, nothing is changed and LoadFromFile still
            // returns true with default values.
            if (!ValidateLibraryContents(xmlDoc))
            {
                return;
            }

            // Printed Time
            XmlNode printTimeNode = xmlDoc.SelectSingleNode("./Serialization-Scheme/PrintTime");
            // A missing PrintTime node throws here, and LoadFromFile catches it.
            PrintTime = DateTime.Parse(printTimeNode.InnerText);

            // Counter Scheme ID
            XmlNode counterSchemeNoceId = xmlDoc.SelectSingleNode("./Serialization-Scheme/CounterSchemeId");
            CounterID = new Guid (counterSchemeNoceId.InnerText);

            // UdfDataScheme
            XmlNode udfDataSchemeNoce = xmlDoc.SelectSingleNode("./Serialization-Scheme/DataScheme/UdfDataSchemeXML");
            // The nested loader appends to Counters, so parsing twice into one instance lists each
            // counter twice.
            UdfDataSchemeXML.LoadFromXml(udfDataSchemeNoce);
        }


        /// <summary>
        /// This function updates the counters for the template when printing even if they are different on the disk or new.
        /// </summary>
        /// <param name="templateDesign">The template design</param>
        public static void UpdateCountersFromXML(Design templateDesign)
        {
            CounterInTemplateXML CounterInTemplateXML ;
            // Same folder as _programDataCommonDataFolderPath, built here because the method is
            // static.
            var commonDataFolderPath =
               $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\Syranex Corp\\Syranex Workstation\\CommonData\\Counters";

            // Only schemes whose adapter has the serialized counter type id take part.
            var counterSchemes =
                templateDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
            foreach (var counterScheme in counterSchemes ?? Enumerable.Empty<UdfDataScheme>())
            {
                // The check passes when any file path in the folder contains the scheme id, while
                // the file loaded below is the exact name built from the id and COUNTER_FILE_NAME.
                if (Directory.Exists(commonDataFolderPath) && Directory.EnumerateFiles(commonDataFolderPath).Any(f => f.Contains(counterScheme.SchemeId.ToString())))
                {
                    var counterDataAdapter = counterScheme.DataAdapter as SerializedCounterDataAdapter;
                    var path = Path.Combine(commonDataFolderPath, counterScheme.SchemeId.ToString() + ApplicationConstants.COUNTER_FILE_NAME);
                    // A new instance per scheme keeps one scheme's loaded counters out of the next
                    // scheme's list.
                    CounterInTemplateXML = new CounterInTemplateXML();
                    // The result is not checked. If loading fails, Counters stays empty and the
                    // loop below leaves the template values as they are.
                    CounterInTemplateXML.LoadFromFile(path);
                    // This is what resets the counters on the template
                    for (int counterIndex = 0; counterIndex < counterDataAdapter.Counters.Count && counterIndex < CounterInTemplateXML.UdfDataSchemeXML.Counters.Count; counterIndex++)
                    {
                        // The copy stops at the shorter list: with 3 template counters and 2
                        // stored ones, indexes 0 and 1 are replaced and index 2 keeps its template
                        // value.
                        counterDataAdapter.Counters[counterIndex].CurrentValue = 
                            CounterInTemplateXML.UdfDataSchemeXML.Counters[counterIndex].CurrentValue;
                    }
                }
            }
        }

        /// <summary>
        /// The restore runs only when the label file's design has at least one counter scheme.
        /// </summary>
        public void LoadDifferentFileTypeWithCounterInXMLFile(LabelDesignFile labelTemplateFile)
        {
            if (IsDesignCountainsACounterScheme(labelTemplateFile.UdfDesign))
            {
                UpdateCountersInTemplate(labelTemplateFile.UdfDesign);
            }
        }

        /// <summary>
        /// For each counter scheme it loads the stored file, copies values by position, and sets a
        /// new value on every rich text and barcode entity in the first region that is bound to the
        /// scheme. It then pushes the counters' current values back to the scheme with an update
        /// event.
        /// </summary>
        public void UpdateCountersInTemplate(Design labelDesign)
        {
            var counterSchemes =
                labelDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
            foreach (var counterScheme in counterSchemes ?? Enumerable.Empty<UdfDataScheme>())
            {
                var counterDataAdapter = counterScheme.DataAdapter as SerializedCounterDataAdapter;
                // The file name is the scheme id followed by
                // ApplicationConstants.COUNTER_FILE_NAME.
                var path = Path.Combine(_programDataCommonDataFolderPath, counterScheme.SchemeId.ToString() + ApplicationConstants.COUNTER_FILE_NAME);
                var counterInTemplateXML = new CounterInTemplateXML();
                // A fresh instance per scheme is needed because loading appends to its Counters
                // list.
                var sucess = counterInTemplateXML.LoadFromFile(path);
                if(!sucess)
                {
                    // A missing or unreadable file skips only this scheme; later schemes are
                    // still restored.
                    continue;
                }

                // Same positional copy as in UpdateCountersFromXML, limited by the shorter of the
                // two counter lists.
                for (int counterIndex = 0; counterIndex < counterDataAdapter.Counters.Count && counterIndex < counterInTemplateXML.UdfDataSchemeXML.Counters.Count; counterIndex++)
                {
                    counterDataAdapter.Counters[counterIndex].CurrentValue =
                        counterInTemplateXML.UdfDataSchemeXML.Counters[counterIndex].CurrentValue;
                }
                // Update all elements that use the counter in "int" format with counter default
                foreach (var labelContent in labelDesign.Regions[0].LabelContents)
                {
                    // Only Regions[0] is scanned, and of its entities only rich text and barcode
                    // entities get counter values.
                    foreach (var entity in labelContent.LabelEntities.Where(e => e is RichTextEntity || e is BarcodeEntity).ToList())
                    {
                        if (entity is RichTextEntity richText)
                        {
                            if (!richText.DataSchemeId.Equals(counterScheme.SchemeId))
                            {
                                continue;
                            }

                            // Each bound entity makes its own AddValueToScheme call, and the
                            // returned text replaces the entity's text.
                            var tempValue = counterDataAdapter.AddValueToScheme();
                            richText.Value.Text = tempValue;

                            // Vertical layout is applied after the new text is set, so it covers
                            // the counter value.
                            if (richText.IsVerticalInputEnabled)
                                richText.Value =
                                    TextManipulationUtilities.VerticalizeText(richText.Value);

                            if (richText.AutoFit)
                            {
                                // Asking for the renderer only once relies on the first auto-fit
                                // entity's type id giving a renderer that also serves later
                                // entities.
                                if (_textRenderer == null)
                                {
                                    _textRenderer = RendererFactory.GetRenderer(richText.TypeId) as ITextRenderer;
                                }

                                // The entity's width and height are converted from inches to dots
                                // to give the box the text is fitted into.
                                var textSize = new System.Windows.Size(((PrintEngine.UDF.EntityBase)richText).Width.InchesToDots(), ((PrintEngine.UDF.EntityBase)richText).Height.InchesToDots());
                                _textRenderer.AutoFitTextToBounds((PrintEngine.UDF.EntityBase)richText, textSize);
                            }

                        }
                        else if (entity is BarcodeEntity barcodeEntity)
                        {
                            if (!barcodeEntity.DataSchemeId.Equals(counterScheme.SchemeId))
                            {
                                continue;
                            }

                            var tempValue = counterDataAdapter.AddValueToScheme();
                            barcodeEntity.Value = tempValue;
                            // Human-readable entities tied to the barcode are refreshed so that
                            // they show the new barcode value.
                            BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(
                                barcodeEntity);
                        }
                    }
                }

                // Pairs each counter's position with its current value, read after the entity loop
                // has finished.
                var currentValues = counterDataAdapter.Counters.Select((c, i) => new KeyValuePair<int, string>(counterDataAdapter.Counters.IndexOf(c), c.CurrentValue)).ToList();
                // The update event is raised so listeners on the scheme see the restored values.
                counterScheme.RestoreCounterCurrentValues(currentValues, raiseCounterUpdateEvent: true);

            }
        }
        

        /// <summary>
        /// Counters folder under the common application data folder, matching the one used by
        /// UpdateCountersFromXML.
        /// </summary>
        private readonly string _programDataCommonDataFolderPath =
               $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\Syranex Corp\\Syranex Workstation\\CommonData\\Counters";

        /// <summary>
        /// True when at least one data scheme has the serialized counter adapter type id.
        /// </summary>
        public bool IsDesignCountainsACounterScheme(Design design)
        {
            return  design.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList().Any();
        }

        /// <summary>
        /// Only the root and DataScheme nodes are checked; ParseFromXml reads the other nodes
        /// without checking them.
        /// </summary>
        private bool ValidateLibraryContents(XmlDocument xmlDoc)
        {
            // Verify Serialization Scheme Node
            var serializationScheme = xmlDoc.SelectSingleNode("./Serialization-Scheme");
            if (serializationScheme == null)
            {
                return false;
            }

            // Verify DataScheme Node
            var dataScheme = xmlDoc.SelectSingleNode("./Serialization-Scheme/DataScheme");
            if (dataScheme == null)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
