/*
 * Records a renumbering of the stacked text lines of one label and zone, and replays it in either
 * direction. The mapping holds old line numbers as keys and new ones as values. Redo moves each
 * text entity from its key line to its value line, and Undo moves it back. Both work through a
 * StackedTextHelper set to the stored region, label number and zone id. Both do nothing when the
 * region has no content for that label.
 */
namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using System.Collections.Generic;
    using PrintEngine.Renderers;
    using PrintEngine.UDF;

    /// <summary>
    /// Represents the action of changing line numbers of text entities.
    /// </summary>
    public class ChangeTextLineNumberHistoryItem : IHistoryItem
    {
        private readonly Region region;
        private readonly int labelNumber;
        private readonly Guid zoneId;
        /// <summary>
        /// Old line (key) to new line (value). A repeated new line that has an entity makes Undo's
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, int> lineNumberMapping;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeTextLineNumberHistoryItem"/> class.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="zoneId">The zoneId.</param>
        /// <param name="lineNumberMapping">The mapping between old (key) and new (value) lines.</param>
        public ChangeTextLineNumberHistoryItem(Region region, int labelNumber, Guid zoneId, Dictionary<int, int> lineNumberMapping)
        {
            if (region == null)
            {
                throw new ArgumentNullException("region");
            }

            if (lineNumberMapping == null)
            {
                // A null mapping raises ArgumentOutOfRangeException; zoneId is not checked at all.
                throw new ArgumentOutOfRangeException("lineNumberMapping");
            }

            if (labelNumber < 0)
            {
                throw new ArgumentOutOfRangeException("labelNumber");
            }

            this.region = region;
            this.labelNumber = labelNumber;
            this.zoneId = zoneId;
            this.lineNumberMapping = lineNumberMapping;
        }

        /// <summary>
        /// Undoes the last change.
        /// </summary>
        public void Undo()
        {
            var helper = new StackedTextHelper();
            helper.Region = this.region;
            helper.LabelNumber = this.labelNumber;
            helper.ZoneId = this.zoneId;
            if (this.region.LabelContents.Find(this.labelNumber) != null)
            {
                // Swap the keys and the values
                Dictionary<int, RichTextEntity> oldLineTexts = new Dictionary<int, RichTextEntity>();
                foreach (int line in lineNumberMapping.Values)
                {
                    var entity = helper.GetTextEntityOnLine(line);
                    if (entity != null)
                    {
                        oldLineTexts.Add(line, entity);
                    }
                }

                foreach (var keyval in lineNumberMapping)
                {
                    // Lines that had no entity were left out above, so their pairs are skipped.
                    if (oldLineTexts.ContainsKey(keyval.Value))
                    {
                        oldLineTexts[keyval.Value].LineNumber = keyval.Key;
                    }
                }
            }
        }

        /// <summary>
        /// Redoes the last change.
        /// </summary>
        public void Redo()
        {
            var helper = new StackedTextHelper();
            helper.Region = this.region;
            helper.LabelNumber = this.labelNumber;
            helper.ZoneId = this.zoneId;
            if (this.region.LabelContents.Find(this.labelNumber) != null)
            {
                Dictionary<int, RichTextEntity> oldLineTexts = new Dictionary<int, RichTextEntity>();
                foreach (int line in lineNumberMapping.Keys)
                {
                    // Unlike in Undo, a line with no entity is stored here as null and skipped
                    // below, so every key has an entry for the indexer to read.
                    oldLineTexts.Add(line, helper.GetTextEntityOnLine(line));
                }

                // Swap the keys and the values
                foreach (var keyval in lineNumberMapping)
                {
                    var entity = oldLineTexts[keyval.Key];
                    if (entity != null)
                    {
                        entity.LineNumber = keyval.Value;
                    }
                }
            }
        }
    }
}
