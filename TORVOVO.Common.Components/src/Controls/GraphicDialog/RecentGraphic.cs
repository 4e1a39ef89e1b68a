using System.Xml.Serialization;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    /// <summary>
    /// These are used for saving a data set that a user might want to use again later.
    /// </summary>
    public class RecentGraphic
        {
            [XmlAttribute]
            public string GraphicPath { get; set; }

            public RecentGraphic()
            {
            }
        }
}
