/*
 * Saves a counter data scheme's print time, id and counter values to an XML file, and copies those
 * saved values back into label designs. SaveToDisk writes a Serialization-Scheme document and lets
 * the wrapped UdfDataSchemeXML fill its DataScheme element. LoadFromFile reads such a file and
 * passes it to ParseFromXml, which sets the same three pieces of state again.
 * UpdateCountersFromXML (static) and UpdateCountersInTemplate (instance) both find a design's
 * serialized counter schemes, load each scheme's file from the shared counters folder and copy
 * current values into the scheme's adapter by position. UpdateCountersInTemplate also rewrites the
 * text and barcode entities bound to each scheme.
 */
using PrintEngine.Renderers;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using TORVOVO.Core.Application;
using TORVOVO.Common.Components.ErrorProcessing;
using log4net;
using UdfDataSchemeXML = SolriVia.UdfDataSchemeXML;

namespace TORVOVO.Common.Components
{
    public class CounterInTemplateXML
    {
        #region // Fields & Properties //

        /// <summary>
        /// Machine-wide folder under the common application data location where counter files are
        /// kept. It is computed once, when the type is first used, and SaveToDisk, BuildCounterPath
        /// and both update methods depend on it.
        /// </summary>
        public static readonly string ProgramDataCommonDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Syranex Corp\\Syranex Workstation\\CommonData\\Counters";
        /// <summary>
        /// Created for the first auto-fit text entity in UpdateCountersInTemplate and reused for
        /// every later one on this instance, so its type follows that first entity's TypeId.
        /// </summary>
        private ITextRenderer _textRenderer;

        /// <summary>
        /// PrintTime for the counter
        /// </summary>
        public DateTime PrintTime { get; set; }

        /// <summary>
        /// ID of the counter
        /// </summary>
        public Guid CounterID { get; set; }

        /// <summary>
        /// Counter Schema for the counter
        /// </summary>
        public UdfDataSchemeXML UdfDataSchemeXML;

        #endregion // Fields & Properties

        #region //Constructors

        /// <summary>
        /// Records the current local time and the scheme's id, and wraps the scheme so SaveToDisk
        /// can write its counters.
        /// </summary>
        public CounterInTemplateXML(UdfDataScheme udfDataScheme)
        {
            PrintTime = DateTime.Now;
            CounterID = udfDataScheme.SchemeId;
            UdfDataSchemeXML = new UdfDataSchemeXML(udfDataScheme);
        }

        /// <summary>
        /// Empty instance meant to be filled by LoadFromFile; PrintTime and CounterID keep their
        /// default values until a file is parsed.
        /// </summary>
        public CounterInTemplateXML()
        {
            UdfDataSchemeXML = new UdfDataSchemeXML();
        }

        #endregion //Constructors

        #region //Methods

        /// <summary>
        /// Joins the counters folder with the scheme id text followed by
        /// ApplicationConstants.COUNTER_FILE_NAME, so each scheme id maps to one file name;
        /// Guid.ToString gives the hyphenated default format.
        /// </summary>
        public static string BuildCounterPath(Guid schemeId)
        {
            return Path.Combine(ProgramDataCommonDataFolderPath, schemeId.ToString() + ApplicationConstants.COUNTER_FILE_NAME);
        }

        /// <summary>
        /// Saves the details of counters and stores it in XML file
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveToDisk(string filePath)
        {
            // An empty path is rejected the same way as a null one.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // Creates the shared counters folder even when filePath points somewhere else; if the
            // folder already exists, nothing happens.
            Directory.CreateDirectory(ProgramDataCommonDataFolderPath);

            // Creates a xml document
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);

            // create the root element
            doc.AppendChild(xmlDeclaration);

            // write the attributes
            XmlElement rootElement = doc.CreateElement("Serialization-Scheme");
            doc.AppendChild(rootElement);

            // ParseFromXml does not read this version attribute; it only needs the root and
            // DataScheme elements to be present.
            XmlAttribute attribute = doc.CreateAttribute("FileSchemaVersion");
            attribute.Value = "1.0";
            rootElement.Attributes.Append(attribute);

            XmlElement printTimeElement = doc.CreateElement("PrintTime");
            // Written in the current culture's default DateTime format; ParseFromXml reads it back
            // with DateTime.Parse, which also uses the current culture.
            printTimeElement.InnerText = PrintTime.ToString();
            rootElement.AppendChild(printTimeElement);

            // The variable is reused here; this element holds the scheme id, not a time.
            printTimeElement = doc.CreateElement("CounterSchemeId");

            printTimeElement.InnerText = CounterID.ToString();
            rootElement.AppendChild(printTimeElement);

            XmlElement printHistoryElement = doc.CreateElement("DataScheme");
            rootElement.AppendChild(printHistoryElement);

            // The wrapped scheme writes its own content under DataScheme. ParseFromXml later looks
            // for a UdfDataSchemeXML element under DataScheme, so the two must agree.
            UdfDataSchemeXML.SaveToXml(doc, printHistoryElement);

            XmlTextWriter xmlTextWriter = null;
            try
            {
                // XmlTextWriter creates or overwrites the file. The finally block closes it even
                // when writing throws, so the file handle is released.
                xmlTextWriter = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;
                doc.WriteTo(xmlTextWriter);
                xmlTextWriter.Flush();
            }
            finally
            {
                if (xmlTextWriter != null)
                {
                    xmlTextWriter.Close();
                }
            }
        }

        /// <summary>
        /// Loads counterSchemes from a binary or template file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>Returns true if load is successful or file exists, otherwise returns false</returns>
        public bool LoadFromFile(string filePath)
        {
            // Verify that the file exists.
            if (!File.Exists(filePath))
            {
                return false;
            }
            // Any failure while opening, loading or parsing becomes false instead of an exception:
            // malformed XML, a missing PrintTime or CounterSchemeId node, or an invalid Guid.
            // Properties that ParseFromXml set before the failure keep their new values.
            try
            {
                XmlDocument xmlDoc;
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    xmlDoc = new XmlDocument();
                    // With no resolver set, external entities and DTD references in the file are
                    // not fetched.
                    xmlDoc.XmlResolver = null;
                    using (XmlTextReader xmlReader = new XmlTextReader(fs))
                    {
                        xmlReader.XmlResolver = null;
                        xmlDoc.Load(xmlReader);
                    }
                }
                ParseFromXml(xmlDoc);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the counters schemes from an Xml file
        /// </summary>
        /// <param name="xmlDoc">An XmlDocument object</param>
        public void ParseFromXml(XmlDocument xmlDoc)
        {
            // A document without the root or DataScheme element is skipped without error and the
            // current state stays unchanged.
            if (!ValidateLibraryContents(xmlDoc))
            {
                return;
            }

            // The leading ./ makes the path relative to the document node, so Serialization-Scheme
            // must be the root element.
            XmlNode printTimeNode = xmlDoc.SelectSingleNode("./Serialization-Scheme/PrintTime");

            PrintTime = DateTime.Parse(printTimeNode.InnerText);

            XmlNode counterSchemeId = xmlDoc.SelectSingleNode("./Serialization-Scheme/CounterSchemeId");

            CounterID = new Guid(counterSchemeId.InnerText);

            XmlNode printHistoryNode = xmlDoc.SelectSingleNode("./Serialization-Scheme/DataScheme/UdfDataSchemeXML");

            UdfDataSchemeXML.LoadFromXml(printHistoryNode);
        }

        /// <summary>
        /// Updates the counters in the design from it respective history files if found
        /// </summary>
        /// <param name="templateDesign">Design consists of dataSchemes</param>
        public static void UpdateCountersFromXML(Design templateDesign)
        {
            CounterInTemplateXML counterInTemplateFileXML;
            // Only schemes whose adapter type id matches the serialized counter adapter take part.
            var counterSchemes = templateDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
            foreach (UdfDataScheme counterScheme in (counterSchemes ?? Enumerable.Empty<UdfDataScheme>()))
            {
                // A scheme is processed only when some file in the counters folder contains the
                // scheme id anywhere in its path. The file actually loaded is the one
                // BuildCounterPath names.
                if (Directory.Exists(ProgramDataCommonDataFolderPath) && Directory.EnumerateFiles(ProgramDataCommonDataFolderPath)
                    .Any(f => f.Contains(counterScheme.SchemeId.ToString())))
                {
                    SerializedCounterDataAdapter dataAdapter = counterScheme.DataAdapter as SerializedCounterDataAdapter;

                    string filePath = BuildCounterPath(counterScheme.SchemeId);

                    counterInTemplateFileXML = new CounterInTemplateXML();
                    counterInTemplateFileXML.LoadFromFile(filePath);

                    // Values are copied by position, as far as the saved file holds counters.
                    for (int i = 0; i < dataAdapter.Counters.Count && i < counterInTemplateFileXML.UdfDataSchemeXML.Counters.Count; i++)
                    {
                        dataAdapter.Counters[i].CurrentValue = counterInTemplateFileXML.UdfDataSchemeXML.Counters[i].CurrentValue;
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the design file contain counterScheme or not
        /// </summary>
        /// <param name="labelTemplateFile">Template file which consists of design</param>
        public void LoadDifferentFileTypeWithCounterInXMLFile(LabelDesignFile labelTemplateFile)
        {
            // Designs without a serialized counter scheme are left untouched.
            if (IsDesignCountainsACounterScheme(labelTemplateFile.UDFDesign))
            {
                //The design contians a counter
                UpdateCountersInTemplate(labelTemplateFile.UDFDesign);
            }
        }

        /// <summary>
        /// Updates the counter Scheme from the design in binary template path
        /// </summary>
        /// <param name="labelDesign">Design which consist of dataSchemes</param>
        public void UpdateCountersInTemplate(Design labelDesign)
        {
            var counterSchemes = labelDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
            foreach (UdfDataScheme counterScheme in (counterSchemes ?? Enumerable.Empty<UdfDataScheme>()))
            {
                SerializedCounterDataAdapter dataAdapter = counterScheme.DataAdapter as SerializedCounterDataAdapter;
                // Same path that BuildCounterPath produces for this scheme id.
                string filePath = Path.Combine(ProgramDataCommonDataFolderPath, counterScheme.SchemeId.ToString() + ApplicationConstants.COUNTER_FILE_NAME);

                CounterInTemplateXML existingXML = new CounterInTemplateXML();
                if (!existingXML.LoadFromFile(filePath))
                {
                    // A missing or unreadable file skips only this scheme.
                    continue;
                }

                // Values are copied by position as far as both lists reach. For example, three
                // adapter counters and two saved ones update indexes 0 and 1 and leave the third
                // as it was.
                for (int i = 0; i < dataAdapter.Counters.Count && i < existingXML.UdfDataSchemeXML.Counters.Count; i++)
                {
                    dataAdapter.Counters[i].CurrentValue = existingXML.UdfDataSchemeXML.Counters[i].CurrentValue;
                }

                // Only the first region's label contents are visited. Each entity bound to this
                // scheme receives a value from the adapter, in the order the contents and entities
                // are listed.
                foreach (LabelContent labelContent in labelDesign.Regions[0].LabelContents)
                {
                    var entities = labelContent.LabelEntities.Where(e => e is RichTextEntity || e is BarcodeEntity).ToList();
                    foreach (var labelEntity in entities)
                    {
                        if (labelEntity is RichTextEntity textEntity)
                        {
                            if (textEntity.DataSchemeId.Equals(counterScheme.SchemeId))
                            {
                                // AddValueToScheme is called once per bound entity, so two text
                                // entities on one scheme each get their own call's result.
                                string v = dataAdapter.AddValueToScheme();
                                textEntity.Value.Text = v;

                                if (textEntity.IsVerticalInputEnabled)
                                {
                                    // Verticalizing replaces the whole Value, so it has to come
                                    // after the text is assigned.
                                    textEntity.Value = TextManipulationUtilities.VerticalizeText(textEntity.Value);
                                }

                                if (textEntity.AutoFit)
                                {
                                    if (_textRenderer == null)
                                    {
                                        _textRenderer = RendererFactory.GetRenderer(textEntity.TypeId) as ITextRenderer;
                                    }
                                    // Width and Height are converted from inches to dots to give
                                    // the renderer its target bounds.
                                    Size deviceSize = new Size(textEntity.Width.InchesToDots(), textEntity.Height.InchesToDots());
                                    _textRenderer.AutoFitTextToBounds(textEntity, deviceSize);

                                }
                            }
                        }
                        else if (labelEntity is BarcodeEntity barcodeEntity)
                        {
                            if (barcodeEntity.DataSchemeId.Equals(counterScheme.SchemeId))
                            {
                                string v = dataAdapter.AddValueToScheme();
                                barcodeEntity.Value = v;

                                // Keeps the human-readable entities linked to this barcode in step
                                // with its new value.
                                BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(barcodeEntity);
                            }
                        }
                    }
                }

                // Pairs each counter's position with its current value. For example, counters
                // holding "5" and "9" give (0, "5") and (1, "9").
                List<KeyValuePair<int, string>> counterIndexedValues = dataAdapter.Counters.Select(c => new KeyValuePair<int, string>(dataAdapter.Counters.IndexOf(c), c.CurrentValue)).ToList();

                // Runs after all entities are updated, so the scheme receives the values including
                // any changes made by AddValueToScheme.
                counterScheme.RestoreCounterCurrentValues(counterIndexedValues, true);
            }

        }

        /// <summary>
        /// Checkes whether the provided design contains the counterScheme or not
        /// </summary>
        /// <param name="design">Design which consists of dataSchemes</param>
        /// <returns>Returns true if conatins counter module</returns>
        public bool IsDesignCountainsACounterScheme(Design design)
        {
            return design.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any();
        }
        /// <summary>
        /// Validates the XML document for the contents
        /// </summary>
        /// <param name="xmlDoc">Xml document object</param>
        /// <returns>Returns true if contents are not null else, null</returns>
        private bool ValidateLibraryContents(XmlDocument xmlDoc)
        {
            // Only the root and DataScheme elements are checked. PrintTime and CounterSchemeId are
            // read later by ParseFromXml, which throws there if either is missing.
            if (xmlDoc.SelectSingleNode("./Serialization-Scheme") == null)
            {
                return false;
            }

            if (xmlDoc.SelectSingleNode("./Serialization-Scheme/DataScheme") == null)
            {
                return false;
            }
            return true;
        }
        #endregion //Methods
    }
}
