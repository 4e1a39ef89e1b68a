using System.Windows;
using System.Windows.Documents;
using System.Linq;

namespace PrintEngine.UDF {
  /// <summary>
  /// Dependency properties for improved baseline handling in rich text boxes.
  /// </summary>
  public static class TextBaselineTools {

    public static readonly DependencyProperty BaselineRun =
      DependencyProperty.RegisterAttached("BaselineRun", typeof(bool), typeof(TextBaselineTools), new PropertyMetadata(false));

    public static bool GetIsBaselineRun(DependencyObject obj) {
      return (bool)obj.GetValue(BaselineRun);
    }

    public static void SetIsBaselineRun(DependencyObject obj, bool value) {
      obj.SetValue(BaselineRun, value);
    }

    /// <summary>
    /// Checks if the flow document has baseline set. If not, an empty run
    /// with Baseline set is added to the end of each paragraph.
    /// Returns returns false when no run was added (the Baseline is set for all paragraphs).
    /// </summary>
    public static bool CheckBaseline(this FlowDocument doc) {
      bool added = false;
      foreach (var pa in doc.Blocks.OfType<Paragraph>().ToArray()) {
        if (pa.Inlines.OfType<Run>().Any(x => x.Text != string.Empty && x.Text != RichTextRun.ZeroWidthSpace)
            && pa.Inlines.Any(x => (BaselineAlignment)x.GetValue(Inline.BaselineAlignmentProperty) == BaselineAlignment.Baseline) == false) {

          var lastRun = pa.Inlines.OfType<Run>().LastOrDefault();
          if (lastRun != null) {
            var start = lastRun.ElementEnd;
            var r = new TextRange(start, start);
            r.Text = RichTextRun.ZeroWidthSpace;
            r.ApplyPropertyValue(Inline.BaselineAlignmentProperty, BaselineAlignment.Baseline);
            var newRun = (Run)r.End.Parent;
            newRun.Text = string.Empty;
            TextBaselineTools.SetIsBaselineRun(newRun, true);
            added = true;
          }
        }
      }

      return added;
    }

    /// <summary>
    /// Checks if the RichTextDocument has baseline set. If not, an empty run
    /// with Baseline set (and FontSize as well) is added to the end of each paragraph.
    /// Returns returns false when no run was added (the Baseline is set for all paragraphs).
    /// </summary>
    public static bool CheckBaseline(this RichTextDocument doc) {
      bool added = false;
      foreach (var pa in doc.Paragraphs.ToArray()) {
        if (pa.Runs.Any(x => (x.Text != string.Empty && x.Text != RichTextRun.ZeroWidthSpace))
            && pa.Runs.Any(x => x.Font.BaselineAlignment == BaselineAlignment.Baseline) == false) {

          var r = pa.Runs.LastOrDefault();
          if (r != null) {
            var newRun = r.Clone();
            newRun.Text = string.Empty;
            newRun.Font.BaselineAlignment = BaselineAlignment.Baseline;
            pa.Runs.Add(newRun);
            added = true;
          }
        }
      }

      return added;
    }
  }
}
