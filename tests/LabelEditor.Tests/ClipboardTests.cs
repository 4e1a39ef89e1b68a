using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using Xunit;

namespace LabelEditor.Tests
{
    // Copy and paste of label objects: the bytes ClipboardHelper puts on the clipboard for what the
    // surface's CopyToClipboard hands it, and the objects GetDataFromClipboard makes of them for a
    // paste (WPF's clipboard itself does not run under Mono). WPF's Color is not serializable (nor
    // is the facade's), so the colours go through the editor's surrogates.
    public class ClipboardTests
    {
        [Fact]
        public void CopiedLabelObjectsArePastedWithTheirColours()
        {
            var rectangle = new RectangleEntity
            {
                Position = new Point(0.25, 0.5), Width = 1, Height = 0.5,
                ForeColor = Color.FromArgb(255, 200, 0, 0), BackColor = Color.FromArgb(128, 0, 0, 255),
                DrawBorder = true, BorderColor = Color.FromArgb(255, 0, 128, 0),
            };
            var copied = new List<CopiedLabelObject> { new CopiedLabelObject { LabelObject = rectangle, OriginalEntityID = rectangle.ID, LabelNumber = 1 } };
            copied[0].ResetRange(1);

            var pasted = ClipboardHelper.DeserializeData(ClipboardHelper.SerializeData(copied)) as IList<CopiedLabelObject>;

            Assert.NotNull(pasted);
            var pastedRectangle = Assert.IsType<RectangleEntity>(pasted[0].LabelObject);
            Assert.Equal(rectangle.ID, pasted[0].OriginalEntityID);
            Assert.Equal(new Point(0.25, 0.5), pastedRectangle.Position);
            Assert.Equal(rectangle.ForeColor, pastedRectangle.ForeColor);
            Assert.Equal(rectangle.BackColor, pastedRectangle.BackColor);
            Assert.Equal(rectangle.BorderColor, pastedRectangle.BorderColor);
            Assert.Equal(new[] { 1 }, pasted[0].LabelRange.Labels.ToArray());
        }
    }
}
