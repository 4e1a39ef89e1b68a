using System.Collections.Generic;
using PrintEngine.UDF;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Extensions;
using Xunit;

namespace CommonComponents.Tests
{
    // The template items that a label range receives from the design's template labels.
    public class TemplateItemsTests
    {
        [Fact]
        public void AMisalignedRangeReachesItsLastLabel()
        {
            var design = new Design();
            design.AddRegion(new Region { Width = 2, Height = 1 });
            var template = new Region { Width = 2, Height = 1 };
            // With two printable labels per template, the range 7 to 9 is not aligned to the
            // template's cycle. Its first and last labels must both still reach the callback.
            template.LabelContents.LastPrintableLabelNbr = 2;
            design.AddTemplateRegion(template);
            var file = new LabelDesignFile(false) { UDFDesign = design };

            var labels = new List<int>();
            file.EnumTemplateItems(7, 9, (region, templateRegion, labelNumber, templateLabelNumber) => labels.Add(labelNumber));

            Assert.Contains(7, labels);
            Assert.Contains(9, labels);
        }
    }
}
