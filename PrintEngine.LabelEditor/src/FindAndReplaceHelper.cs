/*
 * Finds and replaces text across a label design, one occurrence at a time or all at once. FindAll
 * walks regions, labels and entities, looks one level into zone containers for rich text that was
 * not generated by a wiremark, and returns one FindAndReplacePosition per occurrence. ReplaceAll
 * rewrites matching paragraphs in every rich text entity, refreshes data-bound records and
 * wiremark-linked text, and records every change as one undo item. ReplaceText passes a single
 * position to FindAndReplaceTextSearch and records one undo item for it. Both replace methods read
 * or reset static search state held on FindAndReplaceTextSearch and EditorSurface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrintEngine.Common.Extensions;
using PrintEngine.UDF;
using PrintEngine.UDF.Enumerations;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Class that helps us to find and find-and-replace strings in a design.
    /// </summary>
    internal class FindAndReplaceHelper
    {
        #region Private objects

        /// <summary>
        /// Editor whose regions, label design, undo stack and selection are read and changed by
        /// every method here.
        /// </summary>
        private readonly EditorSurface _editorSurface;

        #endregion Private objects

        #region Constructor

        internal FindAndReplaceHelper(EditorSurface editorSurface)
        {
            _editorSurface = editorSurface;
        }

        #endregion Constructor

        #region Internal methods

        /// <summary>
        /// Finds all the occurrences of a string in the label design.
        /// </summary>
        /// <param name="textToFind">The string to find</param>
        /// <param name="matchCase">Whether the search is case sensitive</param>
        /// <returns>A list of the locations that contain the string</returns>
        internal IEnumerable<FindAndReplacePosition> FindAll(string textToFind, bool matchCase)
        {
            // Any search text that IsValid rejects throws before the design is walked.
            if (!textToFind.IsValid())
            {
                throw new ArgumentNullException(nameof(textToFind));
            }

            List<FindAndReplacePosition> instancesOfFind = new List<FindAndReplacePosition>();

            foreach (var region in _editorSurface.Regions)
            {
                foreach (var label in region.LabelContents)
                {
                    foreach (var entity in label.LabelEntities)
                    {
                        // Zone containers are searched only through their direct rich text
                        // children, and children generated by a wiremark are left out of the
                        // results.
                        if (entity is ZoneContainerEntity)
                        {
                            var richEntities = ((ZoneContainerEntity)entity).LabelEntities.Where(x => x is RichTextEntity && !(((RichTextEntity)x).IsWiremarkGenerated()));

                            foreach (var ent in richEntities)
                            {
                                foreach (var occurrence in ent.Find(textToFind, matchCase))
                                {
                                    // Each occurrence becomes its own position carrying the
                                    // design, label number and entity, so one entity with two
                                    // matches gives two entries.
                                    instancesOfFind.Add(new FindAndReplacePosition(_editorSurface.LabelDesign, label.LabelNumber, ent, occurrence));
                                }
                            }
                        }
                        else
                        {
                            foreach (var occurrence in entity.Find(textToFind, matchCase))
                            {
                                instancesOfFind.Add(new FindAndReplacePosition(_editorSurface.LabelDesign, label.LabelNumber, entity, occurrence));
                            }
                        }
                    }
                }
            }
            return instancesOfFind;
        }

        /// <summary>
        /// Replaces all occurrences of a string in the label design with a new one.
        /// </summary>
        /// <param name="textToFind">The string to find</param>
        /// <param name="replaceWith">The string to replace it with</param>
        /// <param name="matchCase">Whether the find is case sensitive</param>
        internal void ReplaceAll(string textToFind, string replaceWith, bool matchCase)
        {
            if (!textToFind.IsValid())
            {
                throw new ArgumentNullException(nameof(textToFind));
            }

            if (!replaceWith.IsValid())
            {
                throw new ArgumentNullException(nameof(replaceWith));
            }

            // Clears the shared EndReached flag before any text is changed.
            FindAndReplaceTextSearch.EndReached = false;

            // Pending edits are committed and all shapes deselected before paragraphs are
            // rewritten underneath them.
            _editorSurface.CommitEditingChanges();
            _editorSurface.DeselectAllShapes();

            // The plain strings are kept so they can be restored after each entity, because the
            // loop overwrites textToFind and replaceWith with the vertical forms for entities that
            // use vertical input.
            var sameStringVertical = textToFind;
            var replaceStringVertical = replaceWith;
            var textToFindVertical = FindAndReplaceTextSearch.GetVerticalString(textToFind);
            var replaceWithVertical = FindAndReplaceTextSearch.GetVerticalString(replaceWith);

            // NumberOfLabels is the largest label count in any region: regions holding 3 and 5
            // labels give 5, and a region with fewer labels gets null from Find for the missing
            // indexes.
            int NumberOfLabels = 0;
            foreach (var region in _editorSurface.LabelDesign.Regions)
            {
                NumberOfLabels = NumberOfLabels > region.LabelContents.GetLabelQty() ? NumberOfLabels : region.LabelContents.GetLabelQty();
            }

            int instancesFound = 0;
            // Regex.Escape makes the search literal, so "a.b" matches only "a.b" and not "axb".
            var searchPattern = Regex.Escape(textToFind);

            List<CommandHistory.ShapeTextChangedEntity> entitiesChanged = new List<CommandHistory.ShapeTextChangedEntity>();
            foreach (var region in _editorSurface.LabelDesign.Regions)
            {
                for (int i = 0; i < NumberOfLabels; i++)
                {
                    var label = region.LabelContents.Find(i);
                    if (label == null)
                    {
                        continue;
                    }
                    foreach (var entity in label.LabelEntities.GetNonContainerEntities().Where(x => x is RichTextEntity))
                    {
                        RichTextEntity richTextEntity = entity as RichTextEntity;
                        if (richTextEntity == null) continue;
                        if (richTextEntity.IsVerticalInputEnabled)
                        {
                            textToFind = textToFindVertical;
                            replaceWith = replaceWithVertical;
                        }
                        else
                        {
                            textToFind = sameStringVertical;
                            replaceWith = replaceStringVertical;
                        }
                        // The pattern is rebuilt for each entity because textToFind may have just
                        // been switched to its vertical form.
                        searchPattern = Regex.Escape(textToFind);
                        // The document is cloned before editing so that change detection and the
                        // undo item can compare against it.
                        RichTextDocument oldDocument = richTextEntity.Value.Clone();
                        if (richTextEntity.Value.Text.IsValid() && richTextEntity.Value.Paragraphs.Any())
                        {
                            foreach (RichTextParagraph paragraph in richTextEntity.Value.Paragraphs)
                            {
                                // Matches are counted before replacing, and the total decides
                                // later whether any undo item is pushed; without matchCase both
                                // counting and replacing ignore case.
                                instancesFound += Regex.Matches(paragraph.Text, searchPattern, matchCase ? RegexOptions.None : RegexOptions.IgnoreCase).Count;
                                // Each "$" is doubled so the replacement stays literal: "$5"
                                // becomes "$$5", which Regex.Replace writes out as "$5" rather
                                // than as a group reference.
                                paragraph.Text = Regex.Replace(paragraph.Text, searchPattern, replaceWith.Replace("$", "$$"), matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                            }
                        }
                        
                        //If the RichText has been changed, record it with CommandHistory
                        if (oldDocument.Text != richTextEntity.Value.Text)
                        {
                            //If the richtext is databound, need to refresh the data
                            if (richTextEntity.IsDataBound)
                            {
                                // For a data-bound entity the new document is written back to its
                                // record, found by scheme, column and row.
                                richTextEntity.ParentRegion.OwnerDesign.SetRecordValue(richTextEntity.DataSchemeId, richTextEntity.DataColumn, richTextEntity.DataRow, richTextEntity.Value);
                            }
                            RichTextDocument newDocument = richTextEntity.Value.Clone();
                            // The label index i is stored with the old and new documents so undo
                            // can restore the right label.
                            entitiesChanged.Add(new CommandHistory.ShapeTextChangedEntity(richTextEntity, oldDocument, newDocument, i));
                        }

                        // The plain strings are restored after every entity so the next one starts
                        // from them whatever the current one used.
                        textToFind = sameStringVertical;
                        replaceWith = replaceStringVertical;
                        searchPattern = Regex.Escape(textToFind);

                        //Also need to update corresponding Wiremarks where applicable
                        var zoneContainer = richTextEntity.Parent as ZoneContainerEntity;
                        // Wiremark-linked text is updated for every rich text entity in a
                        // wiremarked container, whether or not its text changed.
                        if (zoneContainer != null && zoneContainer.IsWiremarked)
                        {
                            zoneContainer.UpdateWiremarkLinkedEntitiesText(richTextEntity);
                        }
                    }
                }
            }

            // No undo item is pushed when nothing matched; otherwise all changed entities go into
            // one item, so a single undo reverts the whole replace-all.
            if (instancesFound > 0)
            {
                using (_editorSurface.DeclareChangeBlock())
                {
                    _editorSurface.PushUndoItem(new CommandHistory.ShapeTextChangedHistoryItem(entitiesChanged));
                }
            }
            // Once replacing is finished, labels are pushed back to the UDF and the shared
            // stringTag and LastDirection are reset.
            _editorSurface.UpdateLabelsToUdf();
            EditorSurface.stringTag = string.Empty;
            FindAndReplaceTextSearch.LastDirection = SearchDirection.None;
        }

        /// <summary>
        /// Replaces text in a single occurrence of a string in the label design with another.
        /// </summary>
        /// <param name="textToFind">The string to find</param>
        /// <param name="replaceWith">The replacement string</param>
        /// <param name="position">The position of the string to be replaced</param>
        /// <param name="matchCase">Whether the find is case sensitive</param>
        /// <returns>The location in the design where the replacement was made</returns>
        internal FindAndReplacePosition ReplaceText(string textToFind, string replaceWith, FindAndReplacePosition position, bool matchCase)
        {
            if (!textToFind.IsValid())
            {
                throw new ArgumentNullException("find");
            }

            if (!replaceWith.IsValid())
            {
                throw new ArgumentNullException("replace");
            }

            // Only rich text positions are changed; for any other entity the position is returned
            // with nothing replaced and no undo item.
            if (position.Entity is RichTextEntity)
            {
                RichTextDocument oldDocument;

                var richTextEntity = FindAndReplaceTextSearch.GetRichText(position);
                // The clone taken before ReplaceTextAt becomes the undo item's old document.
                oldDocument = richTextEntity.Value.Clone();
                FindAndReplaceTextSearch.ReplaceTextAt(textToFind, replaceWith, position, matchCase);
                // Every label content that holds the entity is scanned for zone containers that
                // directly contain it, and wiremark-linked text is updated in the ones that are
                // wiremarked.
                foreach (var labelContent in richTextEntity.Contents)
                {
                    foreach (var zoneContainer in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
                    {
                        if (zoneContainer.LabelEntities.Contains(richTextEntity))
                        {
                            if (zoneContainer.IsWiremarked)
                            {
                                zoneContainer.UpdateWiremarkLinkedEntitiesText(richTextEntity);
                            }
                        }
                    }
                }

                // The new document is cloned so later edits to the entity do not change what undo
                // holds.
                _editorSurface.PushUndoItem(new CommandHistory.ShapeTextChangedHistoryItem(richTextEntity, oldDocument, richTextEntity.Value.Clone(), position.LabelNumber));
            }

            // The same position object that was passed in is returned.
            return position;
        }

        #endregion Internal methods
    }
}
