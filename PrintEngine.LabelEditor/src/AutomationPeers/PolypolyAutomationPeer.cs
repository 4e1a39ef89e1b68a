/*
 * Extends a shape automation peer so UI automation clients get more detail about grouped polyline
 * shapes. The item status gets, for each polyline inside the owner's group entity, a marker and a
 * text of stroke colour, fill colour and summed point coordinates from CreatePolylineString. The
 * name becomes a fixed word when the group's shape type ID matches a known one, and the automation
 * ID has one substring rewritten for a single type ID; otherwise the base peer's values are
 * returned.
 */
using PrintEngine.UDF;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;

namespace PrintEngine.LabelEditor.AutomationPeers
{
    public class PolypolyAutomationPeer : ShapeAutomationPeer
    {
        public PolypolyAutomationPeer(ShapeBase shape) : base(shape)
        {
        }

        protected override string GetItemStatusCore()
        {
            // Running sums shared by every polyline of every entity in the group and never reset
            // per line, so if two lines' X values total 3 and 4, the second entry reports 7.
            double totalXPoints = 0;
            double totalYPoints = 0;

            string itemStatus = base.GetItemStatusCore();
            var owner = Owner as ShapeBase;

            // Owners that are not shapes, or whose label entity is not a group, leave the base
            // status unchanged.
            if (owner != null)
            {
                GroupEntity groupEntity = owner.LabelEntity as GroupEntity;

                if (groupEntity != null)
                {
                    foreach (EntityBase entity in groupEntity.EntityList)
                    {
                        PolyPolyLineEntity polyPolyLine = entity as PolyPolyLineEntity;
                        if (polyPolyLine != null)
                        {
                            foreach (PolyLine line in polyPolyLine.PolyLines)
                            {
                                foreach (Point point in line.Points)
                                {
                                    totalXPoints += point.X;
                                    totalYPoints += point.Y;
                                }

                                itemStatus += ",<Polyline>";
                                itemStatus += this.CreatePolylineString(totalXPoints, totalYPoints, line.FillColor, line.StrokeColor);
                            }
                        }
                    }
                }
            }

            return itemStatus.ToString();
        }

        protected override string GetNameCore()
        {
            string name = string.Empty;
            var owner = Owner as ShapeBase;

            if (owner != null)
            {
                // Matches the shape type ID by its ToString text; an unmatched ID leaves name
                // empty, so the base name is used.
                switch ((owner.LabelEntity as GroupEntity).ShapeTypeId.ToString())
                {
                    case "6E212F68-A8FC-48E3-B220-F5A9EEF8971C":
                        name = "CircleGauge";
                        break;
                    case "2CD5A5D9-B305-4907-B23B-BB9AFF92DFCE":
                        name = "MagnehelicGauge";
                        break;
                    case "56D72BF4-0060-4A70-9B98-E96F27B3F40C":
                        name = "GradientScale";
                        break;
                    case "9DB7AA25-1328-4A05-8873-BAFAC43D1E43":
                        name = "RectangleGauge";
                        break;
                    case "BB3012AC-EF3B-429C-9FAE-2E9ED9DDADA8":
                        name = "StripedGauge";
                        break;
                    case "31B691BD-BD4F-4CE1-AA47-A19C9B1EF576":
                        name = "RotationalArrow";
                        break;
                    default:
                        break;
                }
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return base.GetNameCore();
            }
            else
            {
                return name;
            }
        }

        protected override string GetAutomationIdCore()
        {
            string nameValue = base.GetAutomationIdCore();

            // An empty or whitespace base ID is returned as it is, before any owner lookup.
            if (string.IsNullOrWhiteSpace(nameValue))
            {
                return nameValue;
            }

            var owner = Owner as ShapeBase;

            if (owner != null && owner.LabelEntity is GroupEntity)
            {
                // Only this one type ID gets its ID rewritten; Replace changes every occurrence,
                // and IDs without the substring come back unchanged.
                if ((owner.LabelEntity as GroupEntity).ShapeTypeId.ToString() == "6E212F68-A8FC-48E3-B220-F5A9EEF8971C")
                {
                    return nameValue.Replace("NewCircleGaugeShape", "CircleGaugeShape");
                }
                else
                {
                    return nameValue;
                }
            }
            else
            {
                return nameValue;
            }
        }

        /// <summary>
        /// Produces a leading space, then stroke colour, fill colour, X sum and Y sum separated by
        /// single spaces. Math.Round to one decimal rounds halves to even, so 0.25 gives 0.2 and
        /// 0.75 gives 0.8; Convert.ToString formats with the current culture, so the decimal
        /// separator can differ.
        /// </summary>
        private string CreatePolylineString(double totalXPoints, double totalYPoints, Color FillColor, Color StrokeColor)
        {
            StringBuilder polylineSIAString = new StringBuilder(" ");
            polylineSIAString.Append(StrokeColor.ToString());
            polylineSIAString.Append(" ");
            polylineSIAString.Append(FillColor.ToString());
            polylineSIAString.Append(" ");
            polylineSIAString.Append(Convert.ToString(Math.Round(totalXPoints, 1)));
            polylineSIAString.Append(" ");
            polylineSIAString.Append(Convert.ToString(Math.Round(totalYPoints, 1)));

			return polylineSIAString.ToString();
		}
	}
}
