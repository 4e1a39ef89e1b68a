/*
 * Splits linked rich text entities while a recording block is open and records each new piece
 * under the entity it was split from. Blocks nest through a counter. The record map is created
 * when the first block opens and discarded when the last one closes, so nested blocks share it.
 * Every block end re-links recorded pieces: a piece on the same line as its source, or several
 * pieces sharing a line, are replaced in their regions by one shared entity. Undo items are pushed
 * for each swap and each affected label is passed once to UpdateLabelsToUdf.
 */
namespace PrintEngine.LabelEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrintEngine.LabelEditor.CommandHistory;
    using PrintEngine.UDF;

    /// <summary>
    /// Allows recording of linked entity changes during internal operations and fixing them after
    /// completion.
    /// </summary>
    public class RecordLinkedEntityChanges
    {
        /// <summary>
        /// Maps each source rich text to the pieces split from it, each with its region and label
        /// number. It is null whenever no recording block is open.
        /// </summary>
        private Dictionary<RichTextEntity, List<LinkData>> m_mapping;

        /// <summary>
        /// Nesting depth of open recording blocks. SplitRichText requires at least one.
        /// </summary>
        private int m_level;

        private EditorSurface EditorSurface { get; set; }

        internal RecordLinkedEntityChanges(EditorSurface editor)
        {
            this.EditorSurface = editor;
        }

        /// <summary>
        /// Begins recording changes.
        /// </summary>
        /// <returns>The recorder block. Disposing the object ends recording.</returns>
        public IDisposable RecordChanges()
        {
            return new RecordingBlock(this);
        }

        /// <summary>
        /// Splits the rich text and records the change.
        /// </summary>
        public RichTextEntity SplitRichText(Region region, RichTextEntity richText, int labelNumber, bool keepBoundToDataSource)
        {
            // Outside a recording block there is no map to record into, so splitting is refused.
            if (m_level < 1)
            {
                throw new InvalidOperationException();
            }

            // The split covers only the single label labelNumber, because the same value is passed
            // as both start and end of the range.
            var newRichText = (RichTextEntity)this.EditorSurface.SplitLinkedObjectsWithDelete(region, richText, labelNumber, labelNumber, false);

            // Copying the scheme id, column and row keeps the new piece bound to the same data
            // cell as its source.
            if (keepBoundToDataSource)
            {
                newRichText.DataSchemeId = richText.DataSchemeId;
                newRichText.DataColumn = richText.DataColumn;
                newRichText.DataRow = richText.DataRow;
            }

            var linkData = new LinkData();
            linkData.Region = region;
            linkData.RichText = newRichText;
            linkData.LabelNumber = labelNumber;

            List<LinkData> linkDataList = null;
            // Pieces split from the same source accumulate in one list.
            if (m_mapping.ContainsKey(richText))
            {
                linkDataList = m_mapping[richText];
            }
            else
            {
                linkDataList = new List<LinkData>();
                m_mapping.Add(richText, linkDataList);
            }

            linkDataList.Add(linkData);

            return newRichText;
        }

        private void BeginChange()
        {
            // Only the outermost begin creates the map. Inner blocks reuse it, so pieces recorded
            // in inner blocks stay visible to the outer block's end.
            if (m_level == 0)
            {
                m_mapping = new Dictionary<RichTextEntity, List<LinkData>>();
            }

            ++m_level;
        }

        private void EndChange()
        {
            var changedLabelNumbers = new List<int>();
            foreach (var kvPair in m_mapping)
            {
                var originalTextObject = kvPair.Key;
                // A snapshot is iterated because matched pieces are removed from kvPair.Value
                // inside the loop.
                foreach (var splitInfo in kvPair.Value.ToList())
                {
                    // A piece that ended up on its source's line is swapped back to the source
                    // entity and drops out of the pending list.
                    if (splitInfo.RichText.LineNumber == originalTextObject.LineNumber)
                    {
                        this.RelinkEntity(originalTextObject, splitInfo);

                        kvPair.Value.Remove(splitInfo);

                        if (!changedLabelNumbers.Contains(splitInfo.LabelNumber))
                        {
                            changedLabelNumbers.Add(splitInfo.LabelNumber);
                        }
                    }
                }

                var groupedByLineNumber = kvPair.Value.GroupBy(x => x.RichText.LineNumber);
                foreach (var splitInfos in groupedByLineNumber)
                {
                    var splits = splitInfos.ToList();
                    if (splits.Count > 1)
                    {
                        originalTextObject = splits[0].RichText;

                        splits.RemoveAt(0);

                        foreach (var splitInfo in splits)
                        {
                            this.RelinkEntity(originalTextObject, splitInfo);

                            kvPair.Value.Remove(splitInfo);

                            if (!changedLabelNumbers.Contains(splitInfo.LabelNumber))
                            {
                                changedLabelNumbers.Add(splitInfo.LabelNumber);
                            }
                        }
                    }
                }
            }

            // Labels are updated after all swaps, once per label even if it had several swaps.
            foreach (var labelNumber in changedLabelNumbers)
            {
                this.EditorSurface.UpdateLabelsToUdf(labelNumber, labelNumber);
            }

            // The depth is lowered only after processing, so the map still exists during a nested
            // block's end.
            --m_level;

            if (m_level == 0)
            {
                m_mapping = null;
            }
        }

        private void RelinkEntity(RichTextEntity originalTextObject, LinkData splitInfo)
        {
            // The zone id is looked up before the piece is removed from the region, so the undo
            // item records where the piece was.
            var splitZoneId = splitInfo.Region.LabelContents.FindZoneIdByLabelEntity(splitInfo.RichText);

            // The piece is swapped out and the shared entity is added in its place on the same
            // label.
            splitInfo.Region.RemoveLabelEntity(splitInfo.RichText);
            splitInfo.Region.AddLabelEntity(originalTextObject, splitInfo.LabelNumber);

            // Two undo items are pushed in order: deletion of the piece at its old zone, then
            // creation of the shared entity.
            this.EditorSurface.PushUndoItem(new DeleteSelectionHistoryItem(
                splitInfo.RichText,
                splitInfo.Region,
                splitInfo.LabelNumber,
                splitZoneId,
                null,
                true));

            // The zone id is looked up after the add, so it names the zone where the shared entity
            // now sits.
            var createdEntity = new CreatedEntity(
                splitInfo.Region,
                originalTextObject,
                splitInfo.LabelNumber,
                splitInfo.Region.LabelContents.FindZoneIdByLabelEntity(originalTextObject));

            this.EditorSurface.PushUndoItem(new CreateShapeHistoryItem(this.EditorSurface.IsLineMode, new[] { createdEntity }));
        }

        /// <summary>
        /// Construction opens a recording level and Dispose closes it, so a using block pairs each
        /// begin with an end.
        /// </summary>
        private class RecordingBlock : IDisposable
        {
            public RecordLinkedEntityChanges Recorder { get; private set; }

            public RecordingBlock(RecordLinkedEntityChanges recorder)
            {
                this.Recorder = recorder;

                recorder.BeginChange();
            }

            public void Dispose()
            {
                this.Recorder.EndChange();
            }
        }

        private class LinkData
        {
            public Region Region { get; set; }

            public RichTextEntity RichText { get; set; }

            public int LabelNumber { get; set; }
        }
    }
}
