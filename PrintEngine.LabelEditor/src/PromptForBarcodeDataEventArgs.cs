using System.Windows;
using PrintEngine.UDF;
using PrintEngine.LabelProperties;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Routed event data raised when a barcode shape needs its data prompted. Cancel is the only
    /// member with a public setter, so it is how a handler answers back to the raiser.
    /// </summary>
    public class PromptForBarcodeDataEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets the barcode shape.
        /// </summary>
        public IBarcodeShape BarcodeShape { get; protected set; }

        /// <summary>
        /// Returns whether a data prompt show as result on serialization update or from normal editing operations
        /// needed to differentiate on the update dialog form
        /// </summary>
        public bool IsSerializationUpdate { get; protected set; }

        /// <summary>
        /// Returns parent label object on label editor 
        /// </summary>
        public Label CurrentLabel { get; protected set; }

        /// <summary>
        /// Returns if Barcode shape object is new
        /// <remarks>will need to know if shape is a new one and was not previously serialized.  
        /// If so we will not perform the cancel action on close</remarks>
        /// </summary>
        public bool IsNewBarcodeShape { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether to cancel the barcode data prompt.
        /// </summary>
        /// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
        public bool Cancel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PromptForBarcodeDataEventArgs"/> class.
        /// </summary>
        public PromptForBarcodeDataEventArgs(RoutedEvent id, IBarcodeShape shape, bool isSerializationUpdate, bool isNewBarcodeShape)
            : base(id)
        {
            // CurrentLabel is not set by this constructor. It stays null unless a derived class
            // assigns it through the protected setter.
            this.BarcodeShape = shape;
           IsSerializationUpdate = isSerializationUpdate;
           IsNewBarcodeShape = isNewBarcodeShape;
        }
        
    }
}
