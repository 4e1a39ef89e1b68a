/*
 * Extends the base bidirectional info with a micro-cut capability for wide continuous substrate.
 * It also passes every label part the base class builds through the rotation adjuster, which can
 * return null.
 */
using PICLSharp;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices.PICL.PiclPrinter;
using ME.MonitoringEngineShared;

namespace PrintEngine.PrinterServices.PICL
{
    public class S3700BidirectionalInfo : piclBidirectionalInfo
    {
        public override ECutCapability GetCutCapability()
        {
            // Both conditions are needed; anything else leaves the base class to decide.
            if (Width >= 3960 && IsSubstrateContinuous)
            {
                return ECutCapability.Continuous12InMicroCut;
            }

            return base.GetCutCapability();
        }

        internal override LabelPartInfo CreateLabelPartInfoFromPiclProperties(IPiclObject piclObject)
        {
            return PiclPartGeometryAdjuster.ApplyI5300RotationLogic(base.CreateLabelPartInfoFromPiclProperties(piclObject), piclObject);
        }
    }
}
