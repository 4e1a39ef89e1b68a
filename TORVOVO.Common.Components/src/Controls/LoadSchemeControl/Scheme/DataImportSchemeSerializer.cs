/*
 * Converts a DataImportScheme to and from XML. Save builds the whole document in memory under a
 * DataImport root and writes it into a truncated stream. Load passes the stream through an
 * XmlReader configured by GetSettings, then fills the scheme section by section. Writing always
 * stamps FileSchemaVersion 2.0; reading accepts 1.0 or 2.0 and uses the version to choose how
 * column formats are laid out. The saved table and columns are looked up in the scheme's
 * AvailableTablesInformation, so that list must be filled before Load is called. Listed I/O, XML
 * and format errors are rethrown as DataImportSchemeSerializerException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using System.Xml;
using System.Xml.Schema;
using TORVOVO.Common.Components.Enums;
using PrintEngine.Common;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding.DateTimeData;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme
{
    /// <summary>
    /// Stateless: every member is static, and the only shared data are the two version strings and
    /// the extension skip list, so no setup is needed between calls.
    /// </summary>
    public static class DataImportSchemeSerializer
    {
        /// <summary>
        /// Version of the older layout, where each Column carries a single SideIndex,
        /// VisualElementType and ColumnOffset as its own attributes; it is accepted on read but
        /// never written.
        /// </summary>
        private const string _fileSchemeVersion = "1.0";
        /// <summary>
        /// Version of the layout with a ColumnFormats list per Column; WriteRoot always stamps this
        /// value and VersionWithMultiplyLinkingSupport tests for it when reading.
        /// </summary>
        private const string _fileSchemeVersionWithMultiplyColumnsSupport = "2.0";
        /// <summary>
        /// Extensions for which GetSettings still attaches the schema but does not switch on
        /// validation; matching ignores letter case.
        /// </summary>
        private static readonly List<string> schemeExtensionsToSkip = new List<string> { ".BWAI", ".BWAS" };

        private static Uri Schema
        {
            get
            {
                // Need to load assembly containing the schema:
                // Otherwise static constructors of embedded XAML documents
                // might not have been called yet.
                Assembly.Load("LabelMark.DataImportModule.Common");
                // A pack URI of the form /AssemblyName;component/path addresses a resource
                // compiled into that referenced assembly; GetSettings opens it through
                // Application.GetResourceStream.
                return new Uri(@"/LabelMark.DataImportModule.Common;component/dataimport.xsd", UriKind.RelativeOrAbsolute);
            }
        }   

        /// <summary>
        /// Saves the specified data import scheme.
        /// </summary>
        /// <param name="dataImportScheme">The data import scheme.</param>
        /// <param name="stream">The stream.</param>
        public static void Save(DataImportScheme dataImportScheme, Stream stream)
        {
            try
            {
                // Truncates first so a shorter document does not leave the tail of earlier content
                // behind; this needs a seekable, writable stream, and a stream that cannot seek
                // throws NotSupportedException, which is rewrapped below.
                stream.SetLength(0);
                var settings = new XmlWriterSettings { Indent = true };
                // Disposing the writer flushes it; with default settings the underlying stream
                // stays open for the caller to close.
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    WriteXml(dataImportScheme, writer);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Each caught stream or argument failure is rethrown with the same message and the
                // original as inner exception, so callers handle a single exception type.
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
            catch (ArgumentException ex)
            {
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
            catch (PathTooLongException ex)
            {
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
            catch (FileNotFoundException ex)
            {
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
            catch (NotSupportedException ex)
            {
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Loads the specified data import scheme.
        /// </summary>
        /// <param name="dataImportScheme">The data import scheme.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="fileExtension">The extension of the loaded file.</param>
        public static void Load(DataImportScheme dataImportScheme, Stream stream, string fileExtension)
        {
            try
            {
                // Settings are built first because schema validation has to be configured before
                // the reader is created; GetSettings can throw InvalidOperationException, which is
                // caught below.
                var settings = GetSettings(fileExtension);
                using (var reader = XmlReader.Create(stream, settings))
                {
                    ReadXml(dataImportScheme, reader);
                }
            }
            catch (XmlException ex)
            {
                // Malformed XML surfaces as XmlException and is rewrapped with the same message.
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
            catch (InvalidOperationException ex)
            {
                // Covers the missing-schema case from GetSettings and Enumerable.First failing
                // when a saved column name is absent from the selected table.
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The document is built completely in memory, so nothing reaches the writer if any Write
        /// step throws before Save.
        /// </summary>
        private static void WriteXml(DataImportScheme dataImportScheme, XmlWriter writer)
        {
            ExceptionHelper.EnsureArgumentNotNull(dataImportScheme, "dataImportScheme");
            ExceptionHelper.EnsureArgumentNotNull(writer, "writer");

            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.CreateXmlDeclaration();
                var rootNode = WriteRoot(xmlDoc);
                WriteScheme(dataImportScheme, rootNode);
                xmlDoc.Save(writer);
            }
            catch (XmlException ex)
            {
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates the DataImport root with no prefix or namespace and always stamps version 2.0,
        /// so every file written here is read back through the ColumnFormats path.
        /// </summary>
        private static XmlNode WriteRoot(XmlDocument xmlDoc)
        {
            var element = xmlDoc.CreateElement(null, "DataImport", null);
            element.WriteAttributeValue("FileSchemaVersion", _fileSchemeVersionWithMultiplyColumnsSupport);
            return xmlDoc.AppendChild(element);
        }

        /// <summary>
        /// Sections are appended in the order called here, which fixes the element order in the
        /// output; the reader finds each section by name, so reading does not depend on this order.
        /// </summary>
        private static void WriteScheme(DataImportScheme dataImportScheme, XmlNode node)
        {
            node.WriteAttributeValue("Author", dataImportScheme.Author);
            WriteDataSource(dataImportScheme, node);
            WriteLabelData(dataImportScheme, node);
            WriteCriterias(dataImportScheme, node);
            WriteResultData(dataImportScheme, node);
            WriteTargetData(dataImportScheme, node);
            node.WriteElement("Comment", dataImportScheme.Description);
        }

        private static void WriteDataSource(DataImportScheme dataImportScheme, XmlNode node)
        {
            // FileName and Delimiter are omitted when null or empty; ReadDataSourceNode turns a
            // missing one back into an empty string, so both round-trip as empty.
            var datasourceElement = node.OwnerDocument.CreateElement(null, "DataSourceType", null);
            datasourceElement.WriteAttributeValue("Name", dataImportScheme.DataSourceType.ToString());
            datasourceElement.WriteAttributeValue("ConnectionString", dataImportScheme.ConnectionString);
            datasourceElement.WriteAttributeValue("IsFirstRowHeader", dataImportScheme.IsFirstRowHeader.ToString());

            if (!string.IsNullOrEmpty(dataImportScheme.Database))
            {
                datasourceElement.WriteAttributeValue("FileName", dataImportScheme.Database);
            }

            if (!string.IsNullOrEmpty(dataImportScheme.Delimiter))
            {
                datasourceElement.WriteAttributeValue("Delimiter", dataImportScheme.Delimiter);
            }

            datasourceElement.WriteAttributeValue("UseCustomSqlQuery", dataImportScheme.UseCustomSqlQuery.ToString(CultureInfo.InvariantCulture));
            datasourceElement.WriteAttributeValue("CustomSqlQuery", dataImportScheme.CustomSqlQuery);

            var tableElement = node.OwnerDocument.CreateElement(null, "Table", null);
            // The root node is passed only to reach its OwnerDocument for creating elements; the
            // Table element itself ends up inside DataSourceType.
            WriteTable(tableElement, node, dataImportScheme);

            datasourceElement.AppendChild(tableElement);
            node.AppendChild(datasourceElement);
        }

        private static void WriteTable(XmlNode tableNode, XmlNode rootNode, DataImportScheme dataImportScheme)
        {
            // SelectedTable must be non-null here; its Name and Schema are what ReadTableNode
            // later matches against AvailableTablesInformation.
            tableNode.WriteAttributeValue("Name", dataImportScheme.SelectedTable.Name);
            tableNode.WriteAttributeValue("Schema", dataImportScheme.SelectedTable.Schema);
            var xmlSelectedColumns = rootNode.OwnerDocument.CreateElement(null, "SelectedColumns", null);
            // bool.ToString gives True or False; lowercasing stores true or false, which
            // bool.Parse accepts on read.
            xmlSelectedColumns.WriteAttributeValue("DuplicateSide", dataImportScheme.DuplicateDataOnSecondSide.ToString().ToLower());
            
            foreach (var metadata in dataImportScheme.SelectedColumns)
            {
                var xmlColumn = rootNode.OwnerDocument.CreateElement(null, "Column", null);
                xmlColumn.WriteAttributeValue("Name", metadata.Name);
                xmlColumn.WriteAttributeValue("ColumnDataType", metadata.DataType);
                
                // Only columns with a date-time expression get a ColumnDataFormatExpression child;
                // ReadColumnExpression returns null when the child is missing, so a null
                // expression round-trips.
                if (metadata.DateTimeFormatExpression != null)
                {
                    var columnDataFormatExpressionNode = rootNode.OwnerDocument.CreateElement(null, "ColumnDataFormatExpression", null);

                    // Tokens are written in list order and read back in document order, so the
                    // expression keeps its sequence; a token that is neither CommandToken nor
                    // LiteralToken is not written.
                    foreach (DateTimeToken token in metadata.DateTimeFormatExpression.Tokens)
                    {
                        var commandToken = token as CommandToken;
                        var literalToken = token as LiteralToken;

                        if (commandToken != null)
                        {
                            var commandTokenNode = rootNode.OwnerDocument.CreateElement(null, "CommandToken", null);
                            // Fixed pattern with quoted separators, the same one
                            // DateTime.ParseExact uses in ReadColumnExpression; precision stops at
                            // seconds, so fractions of a second are lost on a round trip.
                            commandTokenNode.WriteAttributeValue("Date", commandToken.Date.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
                            commandTokenNode.WriteAttributeValue("UseSystemDateTime", commandToken.UseSystemDateTime.ToString().ToLower());
                            commandTokenNode.WriteAttributeValue("UseDefaultCulture", commandToken.UseDefaultCulture.ToString().ToLower());
                            commandTokenNode.WriteAttributeValue("CultureName", commandToken.CultureName);
                            commandTokenNode.WriteAttributeValue("NativeCommand", commandToken.NativeCommand.ToString().ToLower());
                            commandTokenNode.WriteAttributeValue("Command", commandToken.Command);

                            columnDataFormatExpressionNode.AppendChild(commandTokenNode);
                        }

                        if (literalToken != null)
                        {
                            var literalTokenNode = rootNode.OwnerDocument.CreateElement(null, "LiteralToken", null);
                            literalTokenNode.WriteAttributeValue("Value", literalToken.Value);

                            columnDataFormatExpressionNode.AppendChild(literalTokenNode);
                        }
                    }

                    xmlColumn.AppendChild(columnDataFormatExpressionNode);
                }
                
                // ColumnFormats is written even when empty, because the version 2.0 reader selects
                // it on every column.
                var xmlColumnFormats = rootNode.OwnerDocument.CreateElement(null, "ColumnFormats", null);
                
                foreach (var format in metadata.ColumnFormats)
                {
                    var xmlColumnFormat = rootNode.OwnerDocument.CreateElement(null, "ColumnFormat", null);

                    xmlColumnFormat.WriteAttributeValue("EntityTypeId", format.EntityTypeId.ToString());
                    // LabelNumberOffset is stored under the attribute name ColumnOffset, which is
                    // the name both read paths look for.
                    xmlColumnFormat.WriteAttributeValue("ColumnOffset", format.LabelNumberOffset.ToString());
                    xmlColumnFormat.WriteAttributeValue("SideIndex", format.SideIndex.ToString());
                    xmlColumnFormat.WriteAttributeValue("TemplateObjectId", format.TemplateObjectId.ToString());

                    // Line is written only when LineNumber has a value; on read, an absent Line
                    // leaves LineNumber untouched.
                    if (format.LineNumber.HasValue)
                    {
                        xmlColumnFormat.WriteAttributeValue("Line", format.LineNumber.ToString());
                    }

                    xmlColumnFormats.AppendChild(xmlColumnFormat);
                }

                xmlColumn.AppendChild(xmlColumnFormats);
                xmlSelectedColumns.AppendChild(xmlColumn);
            }

            tableNode.AppendChild(xmlSelectedColumns);
        }

        private static void WriteLabelData(DataImportScheme dataImportScheme, XmlNode node)
        {
            var labelDataNode = node.OwnerDocument.CreateElement(null, "LabelData", null);
            // Copies go in an attribute while the other four values are child elements;
            // ReadLabelData reads them the same way, with ReadAttributeValue and ReadInnerText
            // respectively.
            labelDataNode.WriteAttributeValue("LabelCopies", dataImportScheme.NumberOfCopies.ToString());
            labelDataNode.WriteElement("DataSetRepeats", dataImportScheme.SequenceRepeats.ToString());
            labelDataNode.WriteElement("LabelStep", dataImportScheme.LabelStep.ToString());
            labelDataNode.WriteElement("VerticalLabelsDown", dataImportScheme.VerticalLabelsDown.ToString());
            labelDataNode.WriteElement("ProcessingDirection", dataImportScheme.ProcessingDirection.ToString());
            node.AppendChild(labelDataNode);
        }

        private static void WriteCriterias(DataImportScheme dataImportScheme, XmlNode node)
        {
            var criteriaNode = node.OwnerDocument.CreateElement(null, "Criteria", null);
            var filterCollectionNode = node.OwnerDocument.CreateElement(null, "FilterCollection", null);
            // IsDistinct is required on read, where ReadBoolean parses it with bool.Parse.
            filterCollectionNode.WriteAttributeValue("IsDistinct", dataImportScheme.ExcludeDuplicateRows.ToString().ToLower());
            foreach (var fieldMetadata in dataImportScheme.FilterCriteriaCollection)
            {
                var filterNode = node.OwnerDocument.CreateElement(null, "Filter", null);
                filterNode.WriteElement("Field", fieldMetadata.Field);
                // Enum and Type values are stored through ToString; the reader parses Operator and
                // AndOr with Enum.Parse and FieldType with Type.GetType.
                filterNode.WriteElement("Operator", fieldMetadata.Operator.ToString());
                filterNode.WriteElement("FieldType", fieldMetadata.FieldType.ToString());
                filterNode.WriteElement("Value", fieldMetadata.Value);
                filterNode.WriteElement("AndOr", fieldMetadata.AndOr.ToString());
                filterCollectionNode.AppendChild(filterNode);
            }

            criteriaNode.AppendChild(filterCollectionNode);

            var sortCollectionNode = node.OwnerDocument.CreateElement(null, "SortCollection", null);
            foreach (var fieldMetadata in dataImportScheme.SortCriteriaCollection)
            {
                var sortNode = node.OwnerDocument.CreateElement(null, "Sort", null);
                sortNode.WriteElement("Field", fieldMetadata.Field);
                sortNode.WriteElement("SortOrder", fieldMetadata.SortOrder.ToString());
                sortCollectionNode.AppendChild(sortNode);
            }

            criteriaNode.AppendChild(sortCollectionNode);
            node.AppendChild(criteriaNode);
        }

        private static void WriteResultData(DataImportScheme scheme, XmlNode node)
        {
            var resultNode = node.OwnerDocument.CreateElement(null, "Result", null);
            resultNode.WriteAttributeValue("UseAll", scheme.UseAllRecords.ToString().ToLower());
            // Ranges are written only for a partial selection, and each selected record becomes
            // its own Range with Start equal to End; for example, records 2, 3 and 9 give three
            // ranges 2-2, 3-3 and 9-9, not one 2-3 range.
            if (!scheme.UseAllRecords && scheme.SelectedRecords.Count > 0)
            {
                var rangesNode = node.OwnerDocument.CreateElement(null, "Ranges", null);
                foreach (int selectedRecord in scheme.SelectedRecords)
                {
                    var rangeNode = node.OwnerDocument.CreateElement(null, "Range", null);
                    rangeNode.WriteAttributeValue("Start", selectedRecord.ToString());
                    rangeNode.WriteAttributeValue("End", selectedRecord.ToString());
                    rangesNode.AppendChild(rangeNode);
                }

                resultNode.AppendChild(rangesNode);
            }

            node.AppendChild(resultNode);
        }

        private static void WriteTargetData(DataImportScheme scheme, XmlNode node)
        {
            var targetNode = node.OwnerDocument.CreateElement(null, "Target", null);
            targetNode.WriteAttributeValue("Object", scheme.TargetObject.ToString());
            // SubObject is written as given and restored unchanged by ReadResultTarget.
            targetNode.WriteAttributeValue("SubObject", scheme.TargetSubObject);
            node.AppendChild(targetNode);
        }

        /// <summary>
        /// The whole document is loaded first, so validation errors thrown by the handler from
        /// GetSettings surface before any scheme property is touched.
        /// </summary>
        private static void ReadXml(DataImportScheme dataImportScheme, XmlReader reader)
        {
            ExceptionHelper.EnsureArgumentNotNull(dataImportScheme, "dataImportScheme");
            ExceptionHelper.EnsureArgumentNotNull(reader, "reader");

            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(reader);
                // From here on properties are assigned section by section, so an exception in a
                // later section leaves the earlier ones already set on the scheme.
                var rootNode = ReadRoot(dataImportScheme, xmlDoc);
                ReadScheme(dataImportScheme, rootNode);
            }
            catch (XmlException ex)
            {
                throw new DataImportSchemeSerializerException(ex.Message, ex);
            }
        }

        private static XmlNode ReadRoot(DataImportScheme dataImportScheme, XmlNode node)
        {
            // Starting from the document node, this selects the root element only if it is named
            // DataImport; any other root is rejected.
            var dataImportNode = node.SelectSingleNode(@"./DataImport");
            if (dataImportNode == null)
            {
                throw new DataImportSchemeSerializerException("File format is not valid");
            }

            // Only the exact, case-sensitive strings 1.0 and 2.0 pass; a missing attribute
            // compares unequal to both and is rejected as unsupported.
            if (string.Compare(dataImportNode.ReadAttributeValue("FileSchemaVersion"), _fileSchemeVersion, false) != 0
                && string.Compare(dataImportNode.ReadAttributeValue("FileSchemaVersion"), _fileSchemeVersionWithMultiplyColumnsSupport, false) != 0)
            {
                throw new DataImportSchemeSerializerException("File format is not supported");
            }

            return dataImportNode;
        }

        private static void ReadScheme(DataImportScheme dataImportScheme, XmlNode rootNode)
        {
            dataImportScheme.Author = rootNode.ReadAttributeValue("Author");
            dataImportScheme.Description = rootNode.ReadInnerText("./Comment");
            // Each section is found by XPath name, so element order in the file does not matter;
            // DataSourceType, Criteria, LabelData and Result throw when absent, while a missing
            // Target falls back to defaults.
            ReadDataSourceNode(dataImportScheme, rootNode.SelectSingleNode("./DataSourceType"), VersionWithMultiplyLinkingSupport(rootNode));
            ReadCriterias(dataImportScheme, rootNode.SelectSingleNode("./Criteria"));
            ReadLabelData(dataImportScheme, rootNode.SelectSingleNode("./LabelData"));
            ReadResultData(dataImportScheme, rootNode.SelectSingleNode("./Result"));
            ReadResultTarget(dataImportScheme, rootNode.SelectSingleNode("./Target"));
        }

        private static bool VersionWithMultiplyLinkingSupport(XmlNode rootNode)
        {
            // True only for exactly 2.0; a 1.0 file takes the single-format-per-column read path.
            return rootNode.ReadAttributeValue("FileSchemaVersion") == _fileSchemeVersionWithMultiplyColumnsSupport;
        }

        private static void ReadDataSourceNode(DataImportScheme dataImportScheme, XmlNode node, bool versionWithMultiplyLinking)
        {
            if (node == null)
            {
                throw new DataImportSchemeSerializerException("File format is not valid");
            }

            // The Name attribute holds the DatabaseType member name; passing true makes ReadEnum
            // read an attribute rather than inner text.
            dataImportScheme.DataSourceType = ReadEnum<DatabaseType>(node, "Name", true);
            // The connection string is restored only for the Unknown type; for every other type
            // the scheme keeps whatever ConnectionString it already had.
            if (dataImportScheme.DataSourceType == DatabaseType.Unknown)
            {
                dataImportScheme.ConnectionString = node.ReadAttributeValue("ConnectionString");
            }

            string useCustomSqlQuery = node.ReadAttributeValue("UseCustomSqlQuery");
            // A missing or empty UseCustomSqlQuery means false; any other text goes through
            // bool.Parse, which accepts true or false in any letter case.
            dataImportScheme.UseCustomSqlQuery = string.IsNullOrEmpty(useCustomSqlQuery) ? false : bool.Parse(useCustomSqlQuery);

            string useCustomSqlQueryValue = node.ReadAttributeValue("CustomSqlQuery");
            dataImportScheme.CustomSqlQuery = string.IsNullOrEmpty(useCustomSqlQueryValue) ? string.Empty : useCustomSqlQueryValue;

            dataImportScheme.Database = node.ReadAttributeValue("FileName") ?? string.Empty;
            dataImportScheme.Delimiter = node.ReadAttributeValue("Delimiter") ?? string.Empty;

            var headerAttribute = node.ReadAttributeValue("IsFirstRowHeader");
            // Records whether the file stated the header flag at all; Save always writes it, so an
            // absent flag means the file was not produced by Save, and ReadTableNode then infers
            // the flag from the first column name.
            dataImportScheme.WasSavedFirstRowHeader = !string.IsNullOrEmpty(headerAttribute);
            if (dataImportScheme.WasSavedFirstRowHeader)
            {
                dataImportScheme.IsFirstRowHeader = bool.Parse(headerAttribute);
            }

            ReadTableNode(dataImportScheme, node.SelectSingleNode("./Table"), versionWithMultiplyLinking);
        }

        private static void ReadTableNode(DataImportScheme dataImportScheme, XmlNode node, bool versionWithMultiplyLinking)
        {
            if (node == null)
            {
                throw new DataImportSchemeSerializerException("File format is not valid");
            }

            var tableName = node.ReadAttributeValue("Name");
            // Strips single quotes from both ends, then trailing dollar signs; for example
            // 'Sheet1$' becomes Sheet1$ and then Sheet1, and this trimmed name is what is matched
            // against the available tables.
            tableName = tableName.Trim(new char[] { '\'' }).TrimEnd(new char[] { '$' });
            if (string.IsNullOrEmpty(tableName))
            {
                throw new DataImportSchemeSerializerException("File format is not valid. Table name attribute couldn't be found.");
            }

            var schema = string.Empty;
            // Schema defaults to an empty string when the attribute is absent; a table matches
            // only if both Name and Schema are equal under ordinal string comparison.
            if (node.Attributes["Schema"] != null)
            {
                schema = node.ReadAttributeValue("Schema");
            }

            // FirstOrDefault leaves SelectedTable null when nothing matches; this is reported only
            // once a Column element is processed.
            dataImportScheme.SelectedTable = dataImportScheme
                .AvailableTablesInformation
                .FirstOrDefault(t => t.Name == tableName && t.Schema == schema);

            var selectedColumnsNodes = node.SelectSingleNode("./SelectedColumns");
            if (selectedColumnsNodes == null)
            {
                throw new DataImportSchemeSerializerException("File format is not valid. Selected columns name couldn't be found.");
            }

            var duplicateSideAttribute = selectedColumnsNodes.ReadAttributeValue("DuplicateSide");
            // A missing DuplicateSide means false; a value that is present must parse as a
            // boolean.
            dataImportScheme.DuplicateDataOnSecondSide = !string.IsNullOrEmpty(duplicateSideAttribute) && bool.Parse(duplicateSideAttribute);

            var columnNodes = selectedColumnsNodes.SelectNodes("./Column");
            if (columnNodes != null)
            {
                bool isThisFirstColumn = true;
                foreach (XmlNode columnNode in columnNodes)
                {
                    string columnName = columnNode.ReadAttributeValue("Name");
                    // Because this check sits inside the loop, a SelectedColumns element with no
                    // Column children loads without error even when the table was not found.
                    if (dataImportScheme.SelectedTable == null)
                    {
                        throw new DataImportSchemeSerializerException("File format is not valid. Table couldn't be found.");
                    }

                    DataSourceColumnMetadata selectedDataSourceColumn = null;
                    if (dataImportScheme.WasSavedFirstRowHeader)
                    {
                        // Enumerable.First throws InvalidOperationException when no column of the
                        // selected table has exactly this name; Load rewraps it.
                        selectedDataSourceColumn = dataImportScheme.SelectedTable.Columns.First(c => c.Name == columnName);
                    }
                    else
                    {
                        // Without a saved header flag, only the first column decides it: a first
                        // column named exactly F1 sets IsFirstRowHeader to false, any other name
                        // sets it to true, and later columns are not consulted.
                        if (isThisFirstColumn)
                        {
                            dataImportScheme.IsFirstRowHeader = !columnName.Equals("F1");
                            isThisFirstColumn = false;
                        }

                        selectedDataSourceColumn = dataImportScheme.SelectedTable.Columns.First(c => c.Name == columnName);
                    }

                    // Overwrites the column's expression every time, setting it to null when the
                    // Column has no ColumnDataFormatExpression child.
                    selectedDataSourceColumn.DateTimeFormatExpression = ReadColumnExpression(columnNode);

                    if (versionWithMultiplyLinking)
                    {
                        // In version 2.0 each ColumnFormat child becomes one ColumnFormat added to
                        // the column; EntityTypeId, SideIndex and TemplateObjectId are always
                        // parsed, while Line and ColumnOffset are optional.
                        XmlNodeList columnFormatNodes = columnNode.SelectSingleNode("./ColumnFormats").SelectNodes("./ColumnFormat");
                        if (columnFormatNodes != null)
                        {
                            foreach (XmlNode columnFormatNode in columnFormatNodes)
                            {
                                ColumnFormat columnFormat = new ColumnFormat
                                {
                                    EntityTypeId = Guid.Parse(columnFormatNode.ReadAttributeValue("EntityTypeId")),
                                    SideIndex = int.Parse(columnFormatNode.ReadAttributeValue("SideIndex")),
                                    TemplateObjectId = Guid.Parse(columnFormatNode.ReadAttributeValue("TemplateObjectId"))
                                };

                                var lineNumber = columnFormatNode.ReadAttributeValue("Line");
                                // Only a missing Line is skipped; when present, its text must
                                // parse as an int.
                                if (lineNumber != null)
                                {
                                    columnFormat.LineNumber = int.Parse(lineNumber);
                                }

                                var columnOffset = columnFormatNode.ReadAttributeValue("ColumnOffset");
                                // A missing or empty ColumnOffset leaves LabelNumberOffset at the
                                // value a new ColumnFormat starts with.
                                if (!string.IsNullOrEmpty(columnOffset))
                                {
                                    columnFormat.LabelNumberOffset = int.Parse(columnOffset);
                                }

                                selectedDataSourceColumn.AddColumnFormat(columnFormat);
                            }
                        }
                    }
                    else
                    {
                        // Version 1.0 keeps one format per column as attributes of the Column
                        // itself, so exactly one ColumnFormat is built from them.
                        ColumnFormat columnFormat = new ColumnFormat();

                        if (columnNode.Attributes["SideIndex"] != null)
                        {
                            columnFormat.SideIndex = int.Parse(columnNode.ReadAttributeValue("SideIndex"));
                        }

                        string visualElementType = columnNode.ReadAttributeValue("VisualElementType");
                        // Enum.Parse is case-sensitive here, so the stored name must match a
                        // VisualElementType member exactly.
                        var elementType = (VisualElementType)Enum.Parse(typeof(VisualElementType), visualElementType);

                        // Text and Barcode each map to one fixed entity type id; any other element
                        // type leaves EntityTypeId as the new ColumnFormat had it.
                        switch (elementType)
                        {
                            case VisualElementType.Text:
                                columnFormat.EntityTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");
                                break;
                            case VisualElementType.Barcode:
                                columnFormat.EntityTypeId = new Guid("9CA4BBBE-7CF5-441B-984D-BF378F122262");
                                break;
                        }

                        string labelNumberOffset = columnNode.ReadAttributeValue("ColumnOffset");
                        if (!string.IsNullOrEmpty(labelNumberOffset))
                        {
                            columnFormat.LabelNumberOffset = int.Parse(labelNumberOffset);
                        }

                        selectedDataSourceColumn.AddColumnFormat(columnFormat);
                    }

                    // The column is added to the scheme only after its date-time expression and
                    // formats are attached.
                    dataImportScheme.AddColumn(selectedDataSourceColumn);
                }
            }
        }

        /// <summary>
        /// Builds a DateTimeExpression from the token children in document order, or returns null
        /// when the Column has no ColumnDataFormatExpression element.
        /// </summary>
        private static DateTimeExpression ReadColumnExpression(XmlNode nodeColumn)
        {
            DateTimeExpression resultExpression = null;
            if (nodeColumn.Attributes["ColumnDataFormatString"] != null)
            {
                nodeColumn.ReadAttributeValue("ColumnDataFormatString");
            }

            var expressionNode = nodeColumn.SelectSingleNode("./ColumnDataFormatExpression");
            if (expressionNode != null)
            {
                resultExpression = new DateTimeExpression();
                // Child nodes named neither CommandToken nor LiteralToken are ignored.
                foreach (XmlNode tokenNode in expressionNode.ChildNodes)
                {
                    if (tokenNode.Name == "CommandToken")
                    {
                        var token = new CommandToken();

                        string dateString = tokenNode.ReadAttributeValue("Date");
                        // Parses with the same fixed pattern Save writes; a Date in any other
                        // shape makes ParseExact throw FormatException.
                        token.Date = DateTime.ParseExact(dateString, "yyyy'-'MM'-'dd'T'HH':'mm':'ss", null);
                        token.UseSystemDateTime = ReadBoolean(tokenNode, "UseSystemDateTime");
                        token.UseDefaultCulture = ReadBoolean(tokenNode, "UseDefaultCulture");
                        token.UseDefaultCulture = ReadBoolean(tokenNode, "UseDefaultCulture");
                        token.CultureName = tokenNode.ReadAttributeValue("CultureName");
                        token.NativeCommand = ReadBoolean(tokenNode, "NativeCommand");
                        token.Command = tokenNode.ReadAttributeValue("Command");
                        resultExpression.AddToken(token);
                    }

                    if (tokenNode.Name == "LiteralToken")
                    {
                        var token = new LiteralToken();
                        token.Value = tokenNode.ReadAttributeValue("Value");
                        resultExpression.AddToken(token);
                    }
                }
            }

            return resultExpression;
        }

        private static void ReadCriterias(DataImportScheme dataImportScheme, XmlNode node)
        {
            if (node == null)
            {
                throw new DataImportSchemeSerializerException("File format is not valid");
            }

            // Sort entries are optional: when none match, SelectNodes yields an empty list and the
            // scheme gets an empty sort collection, replacing any previous one.
            var sortNodes = node.SelectNodes("./SortCollection/Sort");
            if (sortNodes != null)
            {
                var sortCriteria = new List<SortCriteria>();
                foreach (XmlNode sortNode in sortNodes)
                {
                    var criteria = new SortCriteria
                    {
                        Field = sortNode.ReadInnerText("./Field"),
                        SortOrder = ReadEnum<FieldSortOrder>(sortNode, "./SortOrder", false)
                    };

                    sortCriteria.Add(criteria);
                }

                dataImportScheme.SortCriteriaCollection = sortCriteria;
            }

            // Unlike SortCollection, the FilterCollection element is required, because its
            // IsDistinct attribute sets ExcludeDuplicateRows.
            var filterCollectionNode = node.SelectSingleNode("./FilterCollection");
            if (filterCollectionNode == null)
            {
                throw new DataImportSchemeSerializerException("File format is not valid");
            }

            dataImportScheme.ExcludeDuplicateRows = ReadBoolean(filterCollectionNode, "IsDistinct");

            var filterNodes = filterCollectionNode.SelectNodes("./Filter");
            if (filterNodes != null)
            {
                var filterCriterias = new List<FilterCriteria>();

                foreach (XmlNode filterNode in filterNodes)
                {
                    var filterCriteria = new FilterCriteria
                    {
                        Field = filterNode.ReadInnerText("./Field"),
                        Operator = ReadEnum<FilterOperator>(filterNode, "./Operator", false),
                        FieldType = ReadType(filterNode, "./FieldType", false),
                        Value = filterNode.ReadInnerText("./Value"),
                        AndOr = ReadEnum<FilterCriteriaBoolean>(filterNode, "./AndOr", false)
                    };

                    filterCriterias.Add(filterCriteria);
                }

                dataImportScheme.FilterCriteriaCollection = filterCriterias;
            }
        }

        private static void ReadLabelData(DataImportScheme scheme, XmlNode node)
        {
            if (node == null)
            {
                throw new DataImportSchemeSerializerException("File format is not valid");
            }

            // Each value is assigned only when present, otherwise the scheme keeps its current
            // value; Convert.ToInt32 throws FormatException on non-numeric text.
            var numberOfCopies = node.ReadAttributeValue("LabelCopies");
            if (numberOfCopies != null)
            {
                scheme.NumberOfCopies = Convert.ToInt32(numberOfCopies);
            }

            var numberOfRepeats = node.ReadInnerText("./DataSetRepeats");
            if (numberOfRepeats != null)
            {
                scheme.SequenceRepeats = Convert.ToInt32(numberOfRepeats);
            }

            var labelStep = node.ReadInnerText("./LabelStep");
            if (labelStep != null)
            {
                scheme.LabelStep = Convert.ToInt32(labelStep);
            }

            var labelsDown = node.ReadInnerText("./VerticalLabelsDown");
            if (labelsDown != null)
            {
                scheme.VerticalLabelsDown = Convert.ToInt32(labelsDown);
            }

            var processingDirection = node.ReadInnerText("./ProcessingDirection");
            if (processingDirection == null)
            {
                // Without a stored direction, it is inferred from VerticalLabelsDown, which is why
                // that value is read first: 3 gives VerticalFirst, while 1 or 0 give
                // HorizontalFirst.
                scheme.ProcessingDirection = scheme.VerticalLabelsDown > 1 ? LabelProcessingDirection.VerticalFirst : LabelProcessingDirection.HorizontalFirst;
                return;
            }

            // The stored text must match a LabelProcessingDirection member name exactly, since
            // this Enum.Parse call is case-sensitive.
            scheme.ProcessingDirection = (LabelProcessingDirection)Enum.Parse(typeof(LabelProcessingDirection), processingDirection);
        }

        private static void ReadResultData(DataImportScheme scheme, XmlNode node)
        {
            if (node == null)
            {
                throw new DataImportSchemeSerializerException("File format is not valid");
            }

            scheme.UseAllRecords = ReadBoolean(node, "UseAll");
            // Cleared before reading so a previous selection is not merged in; with UseAll true
            // the list stays empty.
            scheme.SelectedRecords.Clear();

            if (scheme.UseAllRecords)
            {
                return;
            }

            var rangeNodes = node.SelectNodes("./Ranges/Range");
            if (rangeNodes != null)
            {
                foreach (XmlNode rangeNode in rangeNodes)
                {
                    var start = rangeNode.ReadAttributeValue("Start");
                    var end = rangeNode.ReadAttributeValue("End");

                    if (start != null && end != null)
                    {
                        var s = int.Parse(start);
                        var e = int.Parse(end);
                        // Expands the inclusive range into every record number: Start 3 and End 5
                        // give a count of 5 - 3 + 1 = 3 and add 3, 4 and 5, while Start equal to
                        // End adds that one record, as Save writes it. End one below Start gives a
                        // count of 0 and adds nothing; a lower End makes the count negative, so
                        // Enumerable.Range throws ArgumentOutOfRangeException.
                        scheme.SelectedRecords.AddRange(Enumerable.Range(s, e - s + 1));
                    }
                }
            }
        }

        private static void ReadResultTarget(DataImportScheme scheme, XmlNode node)
        {
            // Target is optional: a missing element resets the target to Text with an empty
            // sub-object.
            if (node == null)
            {
                scheme.TargetObject = DataElementTypeEnum.Text;
                scheme.TargetSubObject = string.Empty;
                return;
            }

            try
            {
                var objectString = node.ReadAttributeValue("Object");
                // Parsing ignores case; any failure, including a missing Object attribute, falls
                // back to Text without raising an error, and SubObject is still read.
                scheme.TargetObject = (DataElementTypeEnum)(Enum.Parse(typeof(DataElementTypeEnum), objectString, true));
            }
            catch
            {
                scheme.TargetObject = DataElementTypeEnum.Text;
            }

            scheme.TargetSubObject = node.ReadAttributeValue("SubObject");
        }

        /// <summary>
        /// The asInnerText flag works opposite to its name: true reads the attribute called name,
        /// while false reads the inner text of the child selected by the XPath in name.
        /// </summary>
        private static T ReadEnum<T>(XmlNode node, string name, bool asInnerText)
        {
            var container = new object();

            try
            {
                if (asInnerText)
                {
                    // Enum.Parse is case-sensitive here and also accepts a numeric string such as
                    // 2, even when no member has that value.
                    container = Enum.Parse(typeof(T), node.ReadAttributeValue(name));
                }
                else
                {
                    container = Enum.Parse(typeof(T), node.ReadInnerText(name));
                }

                return (T)container;
            }
            catch (ArgumentException ex)
            {
                // ArgumentException also covers ArgumentNullException, so a missing value is
                // reported as an invalid format as well.
                throw new DataImportSchemeSerializerException("File format is not valid", ex);
            }
        }

        /// <summary>
        /// Reads a required boolean attribute; bool.Parse accepts true or false in any letter case
        /// with surrounding whitespace, and any other text becomes a format error.
        /// </summary>
        private static bool ReadBoolean(XmlNode node, string attrName)
        {
            try
            {
                return bool.Parse(node.ReadAttributeValue(attrName));
            }
            catch (FormatException ex)
            {
                throw new DataImportSchemeSerializerException("File format is not valid", ex);
            }
        }

        /// <summary>
        /// Same flag meaning as ReadEnum. Type.GetType is called with throwOnError and ignoreCase
        /// both true, so an unknown name throws TypeLoadException instead of returning null; a name
        /// without an assembly qualifier resolves only against the calling assembly and the core
        /// library.
        /// </summary>
        private static Type ReadType(XmlNode node, string name, bool asInnerText)
        {
            try
            {
                if (asInnerText)
                {
                    return Type.GetType(node.ReadAttributeValue(name), true, true);
                }

                return Type.GetType(node.ReadInnerText(name), true, true);
            }
            catch (TypeLoadException ex)
            {
                throw new DataImportSchemeSerializerException("File format is not valid", ex);
            }
        }

        /// <summary>
        /// Attaches the compiled XSD to every reader, but switches on schema validation only when
        /// the extension is not in the skip list.
        /// </summary>
        private static XmlReaderSettings GetSettings(string fileExtension)
        {
            var xmlReaderSettings = new XmlReaderSettings();

            StreamResourceInfo schemaResource = System.Windows.Application.GetResourceStream(Schema);
            
            // This InvalidOperationException reaches the catch in Load and is rewrapped as a
            // serializer exception.
            if (schemaResource is null)
                throw new InvalidOperationException("Cannot locate XSD schema.");

            XmlReader xmlReader = XmlReader.Create(schemaResource.Stream);
            XmlSchemaSet xmlSchemaSet = new XmlSchemaSet();
            xmlSchemaSet.Add(null, xmlReader);
            xmlReaderSettings.Schemas = xmlSchemaSet;
            // Compiling here makes schema errors surface now rather than on the first read.
            xmlReaderSettings.Schemas.Compile();

            // Both sides are lowercased with the invariant culture, so .BWAS and .bwas count as
            // the same; fileExtension must include the leading dot to match.
            if (!schemeExtensionsToSkip.Any(x => x.ToLowerInvariant().Equals(fileExtension.ToLowerInvariant())))
            {
                xmlReaderSettings.ValidationType = ValidationType.Schema;
                xmlReaderSettings.ValidationEventHandler += (o, e) =>
                {
                    // The handler throws on the first reported validation error, so loading stops
                    // at that point; warnings are not reported because ReportValidationWarnings is
                    // not set.
                    throw new DataImportSchemeSerializerException("File format is not valid", e.Exception);
                };
            }

            return xmlReaderSettings;
        }
    }
}
