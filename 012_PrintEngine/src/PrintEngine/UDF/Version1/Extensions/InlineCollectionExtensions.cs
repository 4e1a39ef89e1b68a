using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace PrintEngine.UDF.Version1.Extensions
{
    /// <summary>
    /// Flattens inlines into a list of independent runs, which can then be added to other
    /// documents.
    /// </summary>
    public static class InlineCollectionExtensions
    {
        public static IEnumerable<Run> BreakIntoRuns(this InlineCollection collection)
        {
            var documentRuns = new List<Run>();
            foreach (var i in collection)
            {
                var r = i as Run;
                if (r != null)
                {
                    // The run is cloned because a Run can belong to only one InlineCollection.
                    documentRuns.Add(r.Clone());
                }

                var s = i as Span;
                if (s != null)
                {
                    var spanRuns = s.Inlines.BreakIntoRuns();
                    foreach (var sr in spanRuns)
                    {
                        // Child runs take on the span's text decorations, since the span that held
                        // them is discarded.
                        sr.SetValue(Inline.TextDecorationsProperty, s.TextDecorations);
                    }
                    documentRuns.AddRange(spanRuns);
                }
            }

            return documentRuns;
        }
    }
}
