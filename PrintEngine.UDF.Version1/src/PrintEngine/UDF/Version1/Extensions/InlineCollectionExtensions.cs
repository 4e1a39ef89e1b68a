/*
 * Flattens an inline collection into a list of cloned Runs, recursing into Spans and folding each
 * span's text decorations into the runs beneath it. Inlines that are neither Run nor Span, such as
 * line breaks or UI containers, are dropped from the result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace PrintEngine.UDF.Version1.Extensions
{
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
                    // Cloned so the returned runs can be added to another collection, since a WPF
                    // inline can have only one parent.
                    documentRuns.Add(r.Clone());
                }

                var s = i as Span;
                if (s != null)
                {
                    var spanRuns = s.Inlines.BreakIntoRuns();
                    foreach (var sr in spanRuns)
                    {
                        // Child runs take on the span's text decorations, in addition to their own,
                        // since the span that held them is discarded.
                        if (sr.TextDecorations == null || sr.TextDecorations.Count == 0)
                        {
                            // A run with no decorations of its own takes the span's collection
                            // directly, even when that collection is null or empty.
                            sr.SetValue(Inline.TextDecorationsProperty, s.TextDecorations);
                        }
                        else if (s.TextDecorations != null && s.TextDecorations.Count > 0)
                        {
                            // When both carry decorations, the merged collection holds the span's
                            // decorations first, then the run's.
                            var merged = new TextDecorationCollection(s.TextDecorations);
                            merged.Add(sr.TextDecorations);
                            sr.SetValue(Inline.TextDecorationsProperty, merged);
                        }
                    }
                    documentRuns.AddRange(spanRuns);
                }
            }

            return documentRuns;
        }
    }
}
