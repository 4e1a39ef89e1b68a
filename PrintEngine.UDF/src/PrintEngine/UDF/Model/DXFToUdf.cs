using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Reads the line geometry of an ASCII DXF drawing (LINE, LWPOLYLINE, POLYLINE/VERTEX) into
    /// polylines for Wmf2UdfConvertor. DXF's y axis points up, so y is negated.
    /// </summary>
    public class DXFToUdf
    {
        public List<PolyLine> PolylineList { get; private set; } = new List<PolyLine>();

        public void ReadFromFile(string path)
        {
            using (var reader = new StreamReader(path))
            {
                Read(reader);
            }
        }

        public void Read(TextReader reader)
        {
            // Reset first so that repeated reads do not add to earlier results.
            PolylineList = new List<PolyLine>();
            var pairs = new List<KeyValuePair<int, string>>();
            string codeLine;
            while ((codeLine = reader.ReadLine()) != null)
            {
                // DXF comes as code/value line pairs; an unpaired last line is dropped, and pairs
                // whose code is not an integer are skipped.
                string valueLine = reader.ReadLine();
                if (valueLine == null)
                    break;
                int code;
                if (int.TryParse(codeLine.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                    pairs.Add(new KeyValuePair<int, string>(code, valueLine.Trim()));
            }

            PolyLine current = null;
            bool inPolyline = false;
            string entity = null;
            double? x = null;
            double x1 = 0, y1 = 0;
            foreach (var pair in pairs)
            {
                // Code 0 starts a new entity. A LINE or LWPOLYLINE is finished only here, so the
                // file must end with a code 0 (such as EOF) for its last entity to be kept.
                if (pair.Key == 0)
                {
                    // The previous entity ends here.
                    if (entity == "LINE" && current != null)
                    {
                        // A LINE's end point (11/21) is added last, after its start point from
                        // 10/20.
                        current.Points.Add(new Point(x1, -y1));
                        Push(current);
                    }
                    else if (entity == "LWPOLYLINE" && current != null)
                    {
                        Push(current);
                    }

                    entity = pair.Value;
                    x = null;
                    if (entity == "SEQEND" && inPolyline)
                    {
                        Push(current);
                        inPolyline = false;
                        current = null;
                    }
                    else if (entity == "LINE" || entity == "LWPOLYLINE" || entity == "POLYLINE")
                    {
                        current = new PolyLine();
                        inPolyline = entity == "POLYLINE";
                    }
                    else if (!(entity == "VERTEX" && inPolyline))
                    {
                        // Any entity other than a VERTEX inside a POLYLINE ends the current one,
                        // so a VERTEX keeps adding points to its POLYLINE.
                        current = null;
                        inPolyline = false;
                    }
                    continue;
                }

                if (current == null)
                    continue;

                double value;
                switch (pair.Key)
                {
                    // A point is taken only when 20 follows 10; x is cleared after each point and
                    // at each entity. E.g. 10 "1.5", 20 "2" gives (1.5, -2).
                    case 10:
                        if (double.TryParse(pair.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                            x = value;
                        break;
                    case 20:
                        // The POLYLINE header's own point is a dummy; its vertices follow.
                        if (x.HasValue && entity != "POLYLINE" && double.TryParse(pair.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            current.Points.Add(new Point(x.Value, -value));
                            x = null;
                        }
                        break;
                    case 11:
                        double.TryParse(pair.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out x1);
                        break;
                    case 21:
                        double.TryParse(pair.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out y1);
                        break;
                    case 70:
                        int flags;
                        // Bit 1 of group 70 marks the polyline as closed.
                        if ((entity == "LWPOLYLINE" || entity == "POLYLINE") && int.TryParse(pair.Value, out flags))
                            current.Closed = (flags & 1) != 0;
                        break;
                }
            }
        }

        private void Push(PolyLine polyLine)
        {
            // Polylines with fewer than two points are dropped.
            if (polyLine != null && polyLine.Points.Count > 1)
                PolylineList.Add(polyLine);
        }
    }
}
