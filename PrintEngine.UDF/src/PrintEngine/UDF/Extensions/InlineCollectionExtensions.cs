using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace PrintEngine.UDF.Extensions
{
    /// <summary>
    /// Helpers for flattening nested inline content into plain runs, as used when saving a document
    /// or turning a table into text.
    /// </summary>
    public static class InlineCollectionExtensions
    {
        /// <summary>
        /// Recursively breaks up an inline collection of one or more Spans 
        /// (as well as Bolds, Underlines, etc.) into a flat list of Runs.
        /// </summary>
        /// <param name="collection">The collection of inlines to process.</param>
        /// <returns>A long list of uniform runs.</returns>
        public static IEnumerable<Run> BreakIntoRuns(
            this InlineCollection collection)
        {
            // create a list of Run instances to aggregate the work
            List<Run> partialRuns = new List<Run>();

            // look at every inline in the container
            foreach (Inline elt in collection)
            {
                // if the inline encapsulates a Run instance...
                Run run = elt as Run;
                // Runs are cloned rather than reused, so the returned runs carry no parent and can
                // be added to another collection.
                if (run != null)
                {
                    // ...then add it to the list and move on
                    partialRuns.Add(run.Clone());
                }
                // if the inline is a container of some type...
                Span span = elt as Span;
                // A Span here covers Bold, Italic, Underline and Hyperlink as well, since they all
                // derive from Span; nested spans recurse to any depth.
                if (span != null)
                {
                    // ...then break it down into new runs
                    IEnumerable<Run> newRuns = BreakIntoRuns(span.Inlines);
                    // The recursive call returns a List, so changes made here to each run also
                    // apply to the runs added below.
                    foreach (Run r in newRuns)
                    {
                        //I have to do something here to maintian the inlines of the parent run 
                        //plating a span in a span so one surviving would be what you see in the ui all others would be lost
                        //unless i do this!
                        if (r.GetValue(Inline.TextDecorationsProperty) != DependencyProperty.UnsetValue)
                        {
                            //we need to clone the value other wise we would override styles on all inlines
                            var newCollection = ((TextDecorationCollection)r.GetValue(Inline.TextDecorationsProperty)).Clone();
                            // Only decorations the run does not already have are merged in, so a
                            // span and a run that both underline do not end up with the underline
                            // twice.
                            bool addedTextDecoration = false;
                            foreach (var textDecoration in span.TextDecorations)
                            {
                                if (!newCollection.Contains(textDecoration))
                                {
                                    //then we need to add this decoration
                                    newCollection.Add(textDecoration);
                                    addedTextDecoration = true;
                                }
                            }
                            if (addedTextDecoration)
                                r.SetValue(Inline.TextDecorationsProperty, newCollection);
                        }
                        else
                        {
                            // A run with no local decorations takes the span's collection itself,
                            // shared rather than copied.
                            r.SetValue(Inline.TextDecorationsProperty, span.TextDecorations);

                        }

                    }
                    // Runs from inner spans are added after their decorations are merged, so outer
                    // spans add on top of what inner spans applied.
                    partialRuns.AddRange(newRuns);
                }
            }
            return partialRuns;
        }
    }
}
