/*
 * Turns one labelmark adjustment XML element into a PrinterAdjustment. The driver attribute is
 * copied, and each optional lm-namespaced size, margin and gap element is scaled from a double
 * into integer part units. The numeric sensor code is mapped to PartSensorType. An absent element
 * leaves its field at zero, which HasAdjustmentsToSave counts as no adjustment. The caller must
 * supply an XmlNamespaceManager that binds the "lm" prefix, or the XPath queries cannot resolve.
 */
using System.Xml;
using PrintEngine.Common;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// Class that represents a label mark printer adjustment.
    /// Deserializes the labelmark part load into a PrinterAdjustment.
    /// </summary>
    public sealed class LabelMarkPrinterAdjustment : PrinterAdjustment
    {
        /// <summary>
        /// Default ctor.
        /// </summary>
        public LabelMarkPrinterAdjustment()
        {
        }

        /// <summary>
        /// Copy Ctor, does a deep copy of <paramref name="adj"/>.
        /// </summary>
        public LabelMarkPrinterAdjustment(PrinterAdjustment adj)
            : base(adj)
        {
        }

        /// <summary>
        /// Returns a parsed PrinterAdjustment, adjusted for Part Db values.
        /// </summary>
        public static PrinterAdjustment ParsePartInfo(XmlNode adjustmentNode, XmlNamespaceManager nsmgr)
        {
            // Built as the derived type only as a working object; the final return copies its
            // values into a plain PrinterAdjustment.
            var ret = new LabelMarkPrinterAdjustment();
            ret.Driver = adjustmentNode.Attributes["driver"].Value;
            var node = adjustmentNode.SelectSingleNode("./lm:width", nsmgr);
            if (node != null)
            {
                // The parsed double is multiplied by UnitConvert.DefaultPartDimension and the cast
                // truncates toward zero. With a factor of 1000, for example, "2.5" gives 2500 and
                // "2.0007" gives 2000. Height, margins and gaps below use the same conversion.
                ret.Width = (int)(XmlConvert.ToDouble(node.InnerText) * UnitConvert.DefaultPartDimension);
            }
            node = adjustmentNode.SelectSingleNode("./lm:height", nsmgr);
            if (node != null)
            {
                ret.Height = (int)(XmlConvert.ToDouble(node.InnerText) * UnitConvert.DefaultPartDimension);
            }
            node = adjustmentNode.SelectSingleNode("./lm:marginleft", nsmgr);
            if (node != null)
            {
                ret.MarginLeft = (int)(XmlConvert.ToDouble(node.InnerText) * UnitConvert.DefaultPartDimension);
            }
            node = adjustmentNode.SelectSingleNode("./lm:margintop", nsmgr);
            if (node != null)
            {
                ret.MarginTop = (int)(XmlConvert.ToDouble(node.InnerText) * UnitConvert.DefaultPartDimension);
            }
            node = adjustmentNode.SelectSingleNode("./lm:gapvertical", nsmgr);
            if (node != null)
            {
                ret.GapVertical = (int)(XmlConvert.ToDouble(node.InnerText) * UnitConvert.DefaultPartDimension);
            }
            node = adjustmentNode.SelectSingleNode("./lm:gaphorizontal", nsmgr);
            if (node != null)
            {
                ret.GapHorizontal = (int)(XmlConvert.ToDouble(node.InnerText) * UnitConvert.DefaultPartDimension);
            }
            node = adjustmentNode.SelectSingleNode("./lm:sensortype", nsmgr);
            if (node != null)
            {
                int type = XmlConvert.ToInt32(node.InnerText);
                // Codes -1, 0, 1 and 2 map to None, Continuous, Gap and Notch. Any other code
                // leaves SensorType at its initial null, the same result as an absent element.
                switch (type)
                {
                    case -1:
                        ret.SensorType = PartSensorType.None;
                        break;
                    case 0:
                        ret.SensorType = PartSensorType.Continuous;
                        break;
                    case 1:
                        ret.SensorType = PartSensorType.Gap;
                        break;
                    case 2:
                        ret.SensorType = PartSensorType.Notch;
                        break;
                }
            }
            else
            {
                ret.SensorType = null;
            }
            // Copies into the base type through its copy constructor, so callers receive a
            // PrinterAdjustment rather than this subclass.
            return new PrinterAdjustment(ret);
        }


    }
}
