using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.Printing.Direct;
using PrintEngine.UDF;
using TORVOVO.Common.Components;
using Xunit;

namespace CommonComponents.Tests
{
    public class DirectPaginatorTests
    {
        // A three-label design, one label a page, with the print options of a Batch Print job file: the
        // first label goes in the first position, so every label gets its page.
        [Fact]
        public void JobFileOptionsPrintEveryLabel()
        {
            var region = new Region { Width = 2, Height = 1 };
            region.AddLabelEntity(new RectangleEntity { Width = 1, Height = 0.5 }, 0, 2);
            var options = new JobFileItem().PrintOptions;
            options.SelectedPrinter = new GenericPrinter { PrinterInfo = new PrinterInformation() };
            options.LabelPartInfo = new LabelPartInfo();

            Assert.Equal(3, new DirectPaginator(region, options).PageCount);
        }
    }
}
