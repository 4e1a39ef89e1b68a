using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Symbology, density and human-readable settings of a barcode entity.
    /// </summary>
    [Serializable]
    public class BarcodeProperties : EntityPropertiesBase
    {
        /// <summary>
        /// Every value is nullable. ApplyTo never writes a null, so a null leaves each entity's own
        /// value in place.
        /// </summary>
        private BarcodeType? _barcodeType;
        private double? _density;
        private double? _ratio;
        private double? _xyRatio;
        private CheckDigitAlgorithm? _checkDigitAlgorithm;
        private PositionPoint? _humanReadableLocation;
        private bool? _isBearerBox;
        private bool? _isFitToFrame;
        private DmxErrorCorrection? _dmxErrorCorrection;
        private QRErrorCorrection? _qrErrorCorrection;
        private string _template;

        public BarcodeType? BarcodeType { get { return _barcodeType; } set { Set(ref _barcodeType, value, "BarcodeType"); } }
        public double? Density { get { return _density; } set { Set(ref _density, value, "Density"); } }
        public double? Ratio { get { return _ratio; } set { Set(ref _ratio, value, "Ratio"); } }
        public double? XYRatio { get { return _xyRatio; } set { Set(ref _xyRatio, value, "XYRatio"); } }
        public CheckDigitAlgorithm? CheckDigitAlgorithm { get { return _checkDigitAlgorithm; } set { Set(ref _checkDigitAlgorithm, value, "CheckDigitAlgorithm"); } }
        public PositionPoint? HumanReadableLocation { get { return _humanReadableLocation; } set { Set(ref _humanReadableLocation, value, "HumanReadableLocation"); } }
        public bool? IsBearerBox { get { return _isBearerBox; } set { Set(ref _isBearerBox, value, "IsBearerBox"); } }
        public bool? IsFitToFrame { get { return _isFitToFrame; } set { Set(ref _isFitToFrame, value, "IsFitToFrame"); } }
        public DmxErrorCorrection? DmxErrorCorrection { get { return _dmxErrorCorrection; } set { Set(ref _dmxErrorCorrection, value, "DmxErrorCorrection"); } }
        public QRErrorCorrection? QRErrorCorrection { get { return _qrErrorCorrection; } set { Set(ref _qrErrorCorrection, value, "QRErrorCorrection"); } }
        public string Template { get { return _template; } set { Set(ref _template, value, "Template"); } }

        public override bool IsAcceptableEntity(EntityBase entity)
        {
            return entity is BarcodeEntity;
        }

        /// <summary>
        /// Values are copied even when null. An entity that is not a barcode leaves the previous
        /// values untouched.
        /// </summary>
        public override void ReadFrom(EntityBase entity)
        {
            var barcode = entity as BarcodeEntity;
            if (barcode == null)
                return;
            BarcodeType = barcode.BarcodeType;
            Density = barcode.Density;
            Ratio = barcode.Ratio;
            XYRatio = barcode.XYRatio;
            CheckDigitAlgorithm = barcode.CheckDigitAlgorithm;
            HumanReadableLocation = barcode.HumanReadableLocation;
            IsBearerBox = barcode.IsBearerBox;
            IsFitToFrame = barcode.IsFitToFrame;
            DmxErrorCorrection = barcode.DmxErrorCorrection;
            QRErrorCorrection = barcode.QRErrorCorrection;
            Template = barcode.Template;
        }

        /// <summary>
        /// Only the values that are set get written. Template is skipped only when null, so an
        /// empty string is written.
        /// </summary>
        public override void ApplyTo(EntityBase entity)
        {
            var barcode = entity as BarcodeEntity;
            if (barcode == null)
                return;
            if (BarcodeType.HasValue) barcode.BarcodeType = BarcodeType.Value;
            if (Density.HasValue) barcode.Density = Density.Value;
            if (Ratio.HasValue) barcode.Ratio = Ratio.Value;
            if (XYRatio.HasValue) barcode.XYRatio = XYRatio.Value;
            if (CheckDigitAlgorithm.HasValue) barcode.CheckDigitAlgorithm = CheckDigitAlgorithm.Value;
            if (HumanReadableLocation.HasValue) barcode.HumanReadableLocation = HumanReadableLocation.Value;
            if (IsBearerBox.HasValue) barcode.IsBearerBox = IsBearerBox.Value;
            if (IsFitToFrame.HasValue) barcode.IsFitToFrame = IsFitToFrame.Value;
            if (DmxErrorCorrection.HasValue) barcode.DmxErrorCorrection = DmxErrorCorrection.Value;
            if (QRErrorCorrection.HasValue) barcode.QRErrorCorrection = QRErrorCorrection.Value;
            if (Template != null) barcode.Template = Template;
        }
    }

    [Serializable]
    public class BarcodePropertyHolder : BarcodeProperties, IPropertyHolder
    {
        private double? _height;

        /// <summary>
        /// Height of the selected barcodes (null when they differ), shown with the selection; the
        /// editor sets it when a barcode's height changes. Not one of the values written back.
        /// </summary>
        [NotASnapshotValue]
        public double? Height { get { return _height; } set { Set(ref _height, value, "Height"); } }

        /// <summary>
        /// The base reload runs first so that Entities already holds the new selection before
        /// heights are compared.
        /// </summary>
        public override void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            base.ReloadNewValues(labelEntities);
            var heights = Entities.Select(e => e.Height).Distinct().ToList();
            // One distinct height gives that height, for example 1.0 and 1.0 give 1.0. Differing
            // heights (1.0 and 2.0) or no entities give null.
            Height = heights.Count == 1 ? heights[0] : (double?)null;
        }
    }
}
