/*
 * Holds the settings of one datacomm label sub-wizard and reads and writes them in the UDF binary
 * format. Each property setter stores a value only when it differs and then raises a change
 * notification. The setters for the serialization scheme and the data import scheme each clear the
 * other one, so at most one of them is set through the properties. Deserialize reads fields in the
 * order Serialize writes them, and it skips fields that older schema versions do not contain.
 * Clone builds a new instance through the same setters and clones both schemes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using PrintEngine.UDF.LegacyData;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Class obsolete - do not use.  Class is saved for the deserialization of older design files.
    /// </summary>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class DatacommInfo : SubWizardInfo
    {
        public int _wirePairs;
        public double _labelPartWidth;
        public double _blockWidth;
        public double _blockHeight;
        public int _startValue;
        public int _stripesQuantity;
        /// <summary>
        /// Starts at 1, so instances made with the parameterless constructor keep 1 unless
        /// CombinedStrips is set. Deserialize only overwrites it for schema version 29 and later.
        /// </summary>
        private int combinedStrips = 1;
        /// <summary>
        /// Public and assigned directly by one constructor, so this field bypasses the setter rule
        /// that clears the data import scheme.
        /// </summary>
        public SerializationSchemeObject _serializationScheme;
        private DataImportSchemeObject _dataImportScheme;
        private string columnName;
        private string schemeFileName;
        /// <summary>
        /// Starts at 0. Only the data-import constructor and Deserialize (when a data import scheme
        /// is present) give it another value.
        /// </summary>
        private int numberOfCharacters;
        public bool _generateBlocks;
        private string _productName;
        private string _productManufacturer;
        private string _productHardwareType;
        /// <summary>
        /// Created once per instance and never replaced. PartByPrinter returns this same
        /// dictionary, so callers add entries to it directly and no change notification is raised.
        /// </summary>
        private Dictionary<string, string> _partByPrinter = new Dictionary<string, string>();

        /// <summary>
        /// Creates a new instance of DatacommInfo class.
        /// </summary>
        public DatacommInfo()
        {
        }

        /// <summary>
        /// Creates a new instance of DatacommInfo class.
        /// </summary>
        /// <param name="wirePairs">WirePairs.</param>
        /// <param name="labelPartWidth">LabelPartWidth.</param>
        /// <param name="blockWidth">BlockWidth.</param>
        /// <param name="blockHeight">BlockHeight.</param>
        /// <param name="startValue">StartValue.</param>
        /// <param name="stripesQuantity">StripesQuantity.</param>
        /// <param name="generateBlocks">If set to true, separate barcodes will be generated.</param>
        public DatacommInfo(int wirePairs, double labelPartWidth, double blockWidth, double blockHeight, int startValue, int stripesQuantity, int combinedStrips,
            bool generateBlocks)
        {
            // Writes the fields directly rather than through the setters, so constructing an
            // instance raises no change notifications.
            _wirePairs = wirePairs;
            _labelPartWidth = labelPartWidth;
            _blockWidth = blockWidth;
            _blockHeight = blockHeight;
            _startValue = startValue;
            _stripesQuantity = stripesQuantity;
            _generateBlocks = generateBlocks;
            this.combinedStrips = combinedStrips;
        }

        /// <summary>
        /// Creates a new instance of DatacommInfo class.
        /// </summary>
        /// <param name="wirePairs">WirePairs.</param>
        /// <param name="labelPartWidth">LabelPartWidth.</param>
        /// <param name="blockWidth">BlockWidth.</param>
        /// <param name="blockHeight">BlockHeight.</param>
        /// <param name="startValue">StartValue.</param>
        /// <param name="stripesQuantity">StripesQuantity.</param>
        /// <param name="serializationScheme">SerializationScheme.</param>
        /// <param name="generateBlocks">If set to true, separate barcodes will be generated.</param>
        public DatacommInfo(int wirePairs, double labelPartWidth, double blockWidth, double blockHeight, int startValue, int stripesQuantity, int combinedStrips, SerializationSchemeObject serializationScheme,
            bool generateBlocks)
            : this(wirePairs, labelPartWidth, blockWidth, blockHeight, startValue, stripesQuantity, combinedStrips, generateBlocks)
        {
            // Runs after the chained constructor has filled the common fields. The data import
            // scheme stays null.
            _serializationScheme = serializationScheme;
        }

        /// <summary>
        /// Creates a new instance of DatacommInfo class.
        /// </summary>
        /// <param name="wirePairs">WirePairs.</param>
        /// <param name="labelPartWidth">LabelPartWidth.</param>
        /// <param name="blockWidth">BlockWidth.</param>
        /// <param name="blockHeight">BlockHeight.</param>
        /// <param name="startValue">StartValue.</param>
        /// <param name="stripesQuantity">StripesQuantity.</param>
        /// <param name="dataImportScheme">DataImportScheme.</param>
        /// <param name="generateBlocks">If set to true, separate barcodes will be generated.</param>
        public DatacommInfo(int wirePairs, double labelPartWidth, double blockWidth, double blockHeight, int startValue, int stripesQuantity, int combinedStrips,
            DataImportSchemeObject dataImportScheme,
            bool generateBlocks)
            : this(wirePairs, labelPartWidth, blockWidth, blockHeight, startValue, stripesQuantity, combinedStrips, generateBlocks)
        {
            _dataImportScheme = dataImportScheme;
            // Unlike the other assignments in the constructors, this goes through the property
            // setter, so it raises a NumberOfCharacters notification.
            NumberOfCharacters = 3;
        }

        /// <summary>
        /// Gets or sets the count of wire pairs.
        /// </summary>
        public int WirePairs
        {
            get
            {
                return _wirePairs;
            }
            set
            {
                // Assigning the current value returns early, so listeners only hear of real
                // changes. The other setters use the same guard.
                if (_wirePairs == value)
                    return;
                _wirePairs = value;
                OnPropertyChanged(new PropertyChangedEventArgs("WirePairs"));
            }
        }

        /// <summary>
        /// Gets or sets the width of the whole art.
        /// </summary>
        public double LabelPartWidth
        {
            get
            {
                return _labelPartWidth;
            }
            set
            {
                if (_labelPartWidth == value)
                    return;
                _labelPartWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LabelPartWidth"));
                // BlocksQuantity is computed from this width, so its listeners are told it may
                // have changed as well.
                OnPropertyChanged(new PropertyChangedEventArgs("BlocksQuantity"));
            }
        }

        /// <summary>
        /// Gets or sets the width of barcode block.
        /// </summary>
        public double BlockWidth
        {
            get
            {
                return _blockWidth;
            }
            set
            {
                if (_blockWidth == value)
                    return;
                _blockWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BlockWidth"));
                // BlocksQuantity divides by this width, so it is notified too.
                OnPropertyChanged(new PropertyChangedEventArgs("BlocksQuantity"));
            }
        }

        /// <summary>
        /// Gets or sets the height of barcode block.
        /// </summary>
        public double BlockHeight
        {
            get
            {
                return _blockHeight;
            }
            set
            {
                if (_blockHeight == value)
                    return;
                _blockHeight = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BlockHeight"));
            }
        }

        /// <summary>
        /// Gets or sets the start pair number.
        /// </summary>
        public int StartValue
        {
            get
            {
                return _startValue;
            }
            set
            {
                if (_startValue == value)
                    return;
                _startValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs("StartValue"));
            }
        }

        /// <summary>
        /// Gets or sets the quantity of pieces with different numbers.
        /// </summary>
        public int StripesQuantity
        {
            get
            {
                return _stripesQuantity;
            }
            set
            {
                if (_stripesQuantity == value)
                    return;
                _stripesQuantity = value;
                OnPropertyChanged(new PropertyChangedEventArgs("StripesQuantity"));
            }
        }

        /// <summary>
        /// Gets or sets the number of combined strips.
        /// </summary>
        public int CombinedStrips
        {
            get
            {
                return combinedStrips;
            }
            set
            {
                if (combinedStrips == value)
                {
                    return;
                }
                combinedStrips = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CombinedStrips"));
            }
        }

        /// <summary>
        /// Gets the quantity of barcode blocks on label.
        /// </summary>
        public int BlocksQuantity
        {
            get
            {
                // The cast truncates toward zero. For example, 100 / 30 = 3.33 gives 3 blocks.
                int retVal = (int)(LabelPartWidth / BlockWidth);
                // A label narrower than one block, such as 20 / 30 = 0.66, truncates to 0 and is
                // raised to 1. Negative results are raised to 1 as well.
                if (retVal < 1)
                    retVal = 1;
                return retVal;
            }
        }

        /// <summary>
        /// Gets or sets the serialization scheme.
        /// </summary>
        public SerializationSchemeObject SerializationScheme
        {
            get
            {
                return _serializationScheme;
            }
            set
            {
                if (_serializationScheme == value)
                    return;
                _serializationScheme = value;
                // Selecting a serialization scheme clears any data import scheme by writing the
                // field directly, so no DataImportScheme notification is raised.
                _dataImportScheme = null;
                OnPropertyChanged(new PropertyChangedEventArgs("SerializationScheme"));
            }
        }

        public DataImportSchemeObject DataImportScheme
        {
            get
            {
                return _dataImportScheme;
            }
            set
            {
                if (_dataImportScheme == value)
                {
                    return;
                }
                _dataImportScheme = value;
                // Mirrors the SerializationScheme setter. A data import scheme replaces any
                // serialization scheme, and no SerializationScheme notification is raised.
                _serializationScheme = null;
                OnPropertyChanged(new PropertyChangedEventArgs("DataImportScheme"));
            }
        }

        public string ColumnName
        {
            get { return columnName; }
            set
            {
                if (columnName == value)
                {
                    return;
                }
                columnName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ColumnName"));
            }
        }

        public int NumberOfCharacters
        {
            get { return numberOfCharacters; }
            set
            {
                if (numberOfCharacters == value)
                {
                    return;
                }
                numberOfCharacters = value;
                OnPropertyChanged(new PropertyChangedEventArgs("NumberOfCharacters"));
            }
        }

        public string SchemeFileName
        {
            get { return schemeFileName; }
            set
            {
                if (schemeFileName == value)
                {
                    return;
                }
                schemeFileName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SchemeFileName"));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the barcode blocks will be generated in article.
        /// </summary>
        public bool GenerateBlocks
        {
            get
            {
                return _generateBlocks;
            }
            set
            {
                if (_generateBlocks == value)
                    return;
                _generateBlocks = value;
                OnPropertyChanged(new PropertyChangedEventArgs("GenerateBlocks"));
            }
        }

        /// <summary>
        /// Gets or sets the name og cable product.
        /// </summary>
        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                if (_productName == value)
                    return;
                _productName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ProductName"));
            }
        }

        /// <summary>
        /// Gets or sets the manufacturer of cable product.
        /// </summary>
        public string ProductManufacturer
        {
            get
            {
                return _productManufacturer;
            }
            set
            {
                if (_productManufacturer == value)
                    return;
                _productManufacturer = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ProductManufacturer"));
            }
        }

        /// <summary>
        /// Gets or sets the hardware type of cable product.
        /// </summary>
        public string ProductHardwareType
        {
            get
            {
                return _productHardwareType;
            }
            set
            {
                if (_productHardwareType == value)
                    return;
                _productHardwareType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ProductHardwareType"));
            }
        }

        /// <summary>
        /// Gets the part by printer model dictionary.
        /// </summary>
        public Dictionary<string, string> PartByPrinter
        {
            get
            {
                return _partByPrinter;
            }
        }

        /// <summary>
        /// Gets a value indicating whether all required fields are set and valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // All three sizes must be positive. After that, either a serialization scheme is
                // set, or all of WirePairs, StartValue and StripesQuantity are positive. For
                // example, widths 100/30 and height 10 with no scheme and StartValue 0 are
                // invalid. A data import scheme alone does not make the instance valid.
                return LabelPartWidth > 0 &&
                    BlockWidth > 0 &&
                    BlockHeight > 0 && (SerializationScheme != null || (WirePairs > 0 &&
                        StartValue > 0 && StripesQuantity > 0));
            }
        }

        /// <inheritdoc />
        public override SubWizardType SubWizardType
        {
            get { return SubWizardType.Datacomm; }
        }

        /// <inheritdoc />
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Files older than schema version 14 cannot hold this record, so reading one is
            // rejected.
            if (context.UdfSchemaVersion < 14)
                throw new InvalidFileFormatException("DatacommInfo cannot exist in this file format version.");
            // The values are assigned through the setters, so each one read raises a notification
            // when it differs from the current value.
            WirePairs = reader.ReadInt32();
            LabelPartWidth = reader.ReadDouble();
            BlockWidth = reader.ReadDouble();
            BlockHeight = reader.ReadDouble();
            StartValue = reader.ReadInt32();
            StripesQuantity = reader.ReadInt32();
            if (context.UdfSchemaVersion >= 18)
            {
                // From version 18 on, a boolean flag says whether a nested serialization scheme
                // follows. Its bytes are read in place, inside this record.
                var hasSerializationScheme = reader.ReadBoolean();
                if (hasSerializationScheme)
                {
                    SerializationScheme = new SerializationSchemeObject();
                    SerializationScheme.Deserialize(reader, context);
                }
            }

            // These three strings and the dictionary are read for every supported version,
            // directly after the scheme block.
            this.ProductName = reader.ReadString();
            this.ProductManufacturer = reader.ReadString();
            this.ProductHardwareType = reader.ReadString();
            // The dictionary is stored as a count followed by that many key/value string pairs.
            var numElements = reader.ReadInt32();

            for (int i = 0; i < numElements; i++)
            {
                var key = reader.ReadString();
                var value = reader.ReadString();
                // The pairs are added to the existing dictionary, which is empty on a fresh
                // instance. A key repeated in the data makes Dictionary.Add throw.
                PartByPrinter.Add(key, value);
            }

            if (context.UdfSchemaVersion >= 21)
            {
                GenerateBlocks = reader.ReadBoolean();
            }
            else
            {
                // Files before version 21 carry no flag, so blocks are generated by default.
                GenerateBlocks = true;
            }

            if (context.UdfSchemaVersion >= 28)
            {
                bool hasDataImportScheme = reader.ReadBoolean();

                // The scheme, file name, column name and character count are present only when the
                // flag is true. Otherwise those properties keep their current values.
                if (hasDataImportScheme)
                {
                    // Because this setter clears SerializationScheme, a record that contains both
                    // schemes ends up with only the data import scheme.
                    DataImportScheme = new DataImportSchemeObject();
                    DataImportScheme.Deserialize(reader, context);
                    SchemeFileName = reader.ReadString();
                    ColumnName = reader.ReadString();
                    NumberOfCharacters = reader.ReadInt32();
                }
            }

            if (context.UdfSchemaVersion >= 29)
            {
                // Older files leave CombinedStrips at its current value, which is 1 on a fresh
                // instance.
                CombinedStrips = reader.ReadInt32();
            }
        }

        /// <inheritdoc />
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // Always writes the newest layout, with every flag and field that Deserialize reads
            // for schema version 29 and later. The order must match Deserialize field for field.
            writer.Write(WirePairs);
            writer.Write(LabelPartWidth);
            writer.Write(BlockWidth);
            writer.Write(BlockHeight);
            writer.Write(StartValue);
            writer.Write(StripesQuantity);
            // The boolean flag lets the reader know whether nested scheme bytes follow.
            if (SerializationScheme != null)
            {
                writer.Write(true);
                SerializationScheme.Serialize(writer, context);
            }
            else
                writer.Write(false);

            writer.Write(ProductName);
            writer.Write(ProductManufacturer);
            writer.Write(ProductHardwareType);
            // The count comes first so the reader knows how many key/value pairs to read.
            writer.Write(PartByPrinter.Count);

            foreach (var key in PartByPrinter.Keys)
            {
                writer.Write(key);
                writer.Write(PartByPrinter[key]);
            }

            writer.Write(GenerateBlocks);
            // The flag and the four data-import values are written in the order Deserialize
            // expects after GenerateBlocks.
            if (DataImportScheme != null)
            {
                writer.Write(true);
                DataImportScheme.Serialize(writer, context);
                writer.Write(SchemeFileName);
                writer.Write(ColumnName);
                writer.Write(NumberOfCharacters);
            }
            else
            {
                writer.Write(false);
            }

            // Written last, matching the version 29 field at the end of Deserialize.
            writer.Write(CombinedStrips);
        }

        /// <inheritdoc />
        public override SubWizardInfo Clone()
        {
            // Builds the copy through the property setters. The new instance has no listeners yet,
            // so the notifications reach no one.
            var retVal = new DatacommInfo();
            retVal.WirePairs = WirePairs;
            retVal.LabelPartWidth = LabelPartWidth;
            retVal.BlockWidth = BlockWidth;
            retVal.BlockHeight = BlockHeight;
            retVal.StartValue = StartValue;
            retVal.StripesQuantity = StripesQuantity;
            retVal.CombinedStrips = CombinedStrips;
            // Each scheme is cloned rather than shared, so editing the copy's scheme leaves this
            // instance's scheme unchanged.
            if (SerializationScheme != null)
                retVal.SerializationScheme = (SerializationSchemeObject)SerializationScheme.Clone();
            if(DataImportScheme != null)
            {
                // Assigned after the serialization scheme, so if both are set, this setter clears
                // the copy's serialization scheme.
                retVal.DataImportScheme = (DataImportSchemeObject)DataImportScheme.Clone();
            }

            retVal.ProductName = ProductName;
            retVal.ProductManufacturer = ProductManufacturer;
            retVal.ProductHardwareType = ProductHardwareType;

            // The copy fills its own new dictionary entry by entry, so the two dictionaries change
            // independently.
            foreach (var key in PartByPrinter.Keys)
                retVal.PartByPrinter.Add(key, PartByPrinter[key]);

            retVal.GenerateBlocks = GenerateBlocks;
            retVal.SchemeFileName = SchemeFileName;
            retVal.ColumnName = ColumnName;
            retVal.NumberOfCharacters = NumberOfCharacters;
            return retVal;
        }
    }
}
