namespace PrintEngine.LabelEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using PrintEngine.LabelEditor.CommandHistory;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Enumerations;

    /// <summary>
    /// The entity text search.
    /// </summary>
    public static class EntityTextSearch
    {
        /// <summary>
        /// Gets or sets the last selected direction.
        /// </summary>
        public static SearchDirection LastDirection { get; set; }

        /// <summary>
        /// Gets or sets the last selected label number. This is used for the replace function.
        /// </summary>
        public static int LastSelectedLabelNumber { get; set; }

        /// <summary>
        /// Used to determine if we reached the end of the labels that are being displayed. This
        /// function returns it being True if the FindText methods have been called on the last label.
        /// </summary>
        public static bool EndReached;

        /// <summary>
        /// Replaces all the occurrences of the string in the editor.
        /// </summary>
        /// <param name="editorSurface">
        /// The editor surface.
        /// </param>
        /// <param name="stringToFind">
        /// String to find.
        /// </param>
        /// <param name="stringToReplaceWith">
        /// String to replace.
        /// </param>
        /// <param name="matchCase">
        /// Determines if the replace is case sensitive or not
        /// </param>
        /// <returns>
        /// The number of strings that were replaced.
        /// </returns>
        public static int ReplaceAll(EditorSurface editorSurface, string stringToFind, string stringToReplaceWith, bool matchCase)
        {
            // The caller's strings are kept so each field can switch between the plain and the
            // vertical form without the vertical form being built from an already converted
            // string.
            string originalStringToFind = stringToFind;
            string originalStringToReplaceWith = stringToReplaceWith;
            string verticalStringToFind = GetVerticalString(stringToFind);
            string verticalReplaceString = GetVerticalString(stringToReplaceWith);

            // The label count is the largest of all regions, so regions with fewer labels are
            // still walked and their missing labels give a null content that is skipped.
            int maxLabelNumber = 0;
            foreach (var region in editorSurface.Regions)
            {
                maxLabelNumber = maxLabelNumber > region.LabelContents.GetLabelQty() ? maxLabelNumber : region.LabelContents.GetLabelQty();
            }

            int replaceCount = 0;
            string pattern = Regex.Escape(stringToFind);

            var shapeTextChangedEntities = new List<ShapeTextChangedEntity>();

            foreach (var region in editorSurface.Regions)
            {
                for (int labelNumber = 0; labelNumber < maxLabelNumber; labelNumber++)
                {
                    LabelContent content = region.LabelContents.Find(labelNumber);
                    if (null != content)
                    {
                        foreach (UDF.EntityBase currentEntity in content.LabelEntities.GetNonContainerEntities())
                        {
                            RichTextEntity richTextEntity = currentEntity as RichTextEntity;

                            if (richTextEntity != null && !richTextEntity.IsWiremarkGenerated())
                            {
                                // Vertical fields store one character per line, so the search and
                                // replacement strings are swapped for their line-per-character
                                // form, e.g. "AB" becomes "A", newline, "B".
                                if (richTextEntity.IsVerticalInputEnabled)
                                {
                                    stringToFind = verticalStringToFind;
                                    stringToReplaceWith = verticalReplaceString;
                                    // The pattern is rebuilt per field because the find string may
                                    // have changed to or from its vertical form since the previous
                                    // field.
                                    pattern = Regex.Escape(stringToFind);
                                }
                                else
                                {
                                    stringToFind = originalStringToFind;
                                    stringToReplaceWith = originalStringToReplaceWith;
                                    pattern = Regex.Escape(stringToFind);
                                }

                                RichTextDocument oldRichText = richTextEntity.Value.Clone();
                                // An empty find string only fills fields whose text is empty, and
                                // never in line mode; each such field counts as one replacement.
                                if (stringToFind == string.Empty)
                                {
                                    if (richTextEntity.Value.Text == string.Empty && !editorSurface.IsLineMode)
                                    {
                                        // Add new text to richTextEntity
                                        richTextEntity.Value.Text = stringToReplaceWith;
                                        replaceCount++;
                                    }
                                }
                                else if (matchCase)
                                {
                                    // With case matched, the count comes from the escaped pattern
                                    // and the change from a plain ordinal Replace, so both see the
                                    // same literal occurrences.
                                    replaceCount += Regex.Matches(richTextEntity.Value.Text, pattern).Count;
                                    richTextEntity.Value.Text = richTextEntity.Value.Text.Replace(stringToFind, stringToReplaceWith);
                                }
                                else
                                {
                                    // Without case matching, the replace goes through Regex so
                                    // that case is ignored; any "$" in the replacement string is
                                    // doubled so it is kept as a literal character.
                                    replaceCount += Regex.Matches(richTextEntity.Value.Text, pattern, RegexOptions.IgnoreCase).Count;
                                    richTextEntity.Value.Text = Regex.Replace(
                                        richTextEntity.Value.Text,
                                        pattern,
                                        stringToReplaceWith.Replace("$", "$$"),
                                        RegexOptions.IgnoreCase);
                                }
                                
                                // Only fields whose text changed are recorded, so the undo item
                                // holds no empty steps and data-bound records are written only
                                // when needed.
                                if (oldRichText.Text != richTextEntity.Value.Text)
                                {
                                    if (richTextEntity.IsDataBound)
                                    {
                                        // Data-bound fields also write the new value back to their
                                        // record so the bound data matches what is shown.
                                        richTextEntity.ParentRegion.OwnerDesign.SetRecordValue(
                                            richTextEntity.DataSchemeId, 
                                            richTextEntity.DataColumn, 
                                            richTextEntity.DataRow, 
                                            richTextEntity.Value);
                                    }

                                    RichTextDocument newRichText = richTextEntity.Value.Clone();
                                    shapeTextChangedEntities.Add(new ShapeTextChangedEntity(
                                        richTextEntity,
                                        oldRichText,
                                        newRichText,
                                        labelNumber));
                                }
                            }
                        }
                    }
                }
            }

            // All changes go into a single undo item so one undo reverts the whole Replace All;
            // nothing is pushed when nothing matched.
            if (replaceCount > 0)
            {
                editorSurface.PushUndoItem(new ShapeTextChangedHistoryItem(shapeTextChangedEntities));
            }

            return replaceCount;
        }

        /// <summary>
        /// Finds the text in the label.
        /// </summary>
        /// <param name="editorSurface">
        /// The editor surface.
        /// </param>
        /// <param name="value">
        /// The value to find.
        /// </param>
        /// <param name="direction">
        /// The direction. 
        /// </param>
        /// <param name="matchCase">
        /// Determines if the replace is case sensitive or not
        /// </param>
        /// <param name="position">
        /// Position information for the location in the richTextEntity that the search will begin in.
        /// </param>
        /// <returns>
        /// The SearchPosition of the next object to search.
        /// </returns>
        public static SearchPosition FindText(EditorSurface editorSurface, string value, SearchDirection direction, bool matchCase, SearchPosition position)
        {
            if (position != null)
            {
                // A position kept from another editor surface cannot be used here, so the search
                // restarts from the start.
                if (position.EditorSurface != editorSurface)
                {
                    position = null;
                }
            }
            
            // Pending edits are committed first so the search reads the text as the user currently
            // sees it.
            editorSurface.CommitEditingChanges();

            if (direction == SearchDirection.Backward)
            {
                position = FindPrevious(editorSurface, value, matchCase, position);   
            }
            else
            {
                position = FindNext(editorSurface, value, matchCase, position);
            }

            return position;
        }

        /// <summary>
        /// When a text value is found, call ReplaceText to replace the string.
        /// </summary>
        /// <param name="editorSurface">
        /// The editor surface.
        /// </param>
        /// <param name="find">
        /// The value to find.
        /// </param>
        /// <param name="replace">
        /// The value to replace the found value with.
        /// </param>
        /// <param name="direction">
        /// The direction to search first.
        /// </param>
        /// <param name="matchCase">
        /// Determines if the replace is case sensitive or not
        /// </param>
        /// <param name="position">
        /// Position information for the location in the richTextEntity that the search will begin in.
        /// </param>
        /// <param name="replaceCurrentSelection">
        /// This is true when the Replace Button is clicked or false if not.  
        /// It is false on the first replace click and needs to perform a find first.
        /// </param>
        /// <returns>
        /// The SearchPosition of the next object to search.
        /// </returns>
        public static SearchPosition ReplaceText(EditorSurface editorSurface, string find, string replace, SearchDirection direction, bool matchCase, SearchPosition position, bool replaceCurrentSelection)
        {
            if (position != null)
            {
                // As in FindText, a position belonging to another surface is dropped.
                if (position.EditorSurface != editorSurface)
                {
                    position = null;
                }
            }
            
            if (direction == SearchDirection.Backward)
            {
                position = ReplacePrevious(editorSurface, find, replace, matchCase, position, replaceCurrentSelection);
            }
            else
            {
                position = ReplaceNext(editorSurface, find, replace, matchCase, position, replaceCurrentSelection);
            }

            return position;
        }

        /// <summary>
        /// Gets the vertical string.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The value for the vertical string.
        /// </returns>
        public static string GetVerticalString(string value)
        {
            // Puts a newline between every character, e.g. "AB" becomes "A" + newline + "B"; an
            // empty string stays empty.
            return string.Join(Environment.NewLine, value.ToCharArray());
        }

        /// <summary>
        /// The get rich text.
        /// </summary>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <returns>
        /// The <see cref="RichTextEntity"/>.
        /// </returns>
        public static RichTextEntity GetRichText(SearchPosition position)
        {
            // Returns the first entity on the position's label whose ID matches, or null when it
            // is gone; an entity that matches but is not rich text also gives null.
            foreach (Region region in position.EditorSurface.Regions)
            {
                LabelContent content = region.LabelContents.Find(position.LabelNumber);
                if (null != content)
                {
                    foreach (UDF.EntityBase currentEntity in content.LabelEntities.GetNonContainerEntities())
                    {
                        if (currentEntity.ID == position.EntityId)
                        {
                            return currentEntity as RichTextEntity;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the list of richtext objects to search from.
        /// </summary>
        /// <remarks>This compiles a list ofrichtextentity objects on the label to search through</remarks>
        /// <param name="editorSurface">
        /// The editor surface.
        /// </param>
        /// <param name="labelNumber">
        /// The label number.
        /// </param>
        /// <param name="isDirectionForward">
        /// The is Direction Forward
        /// </param>
        /// <returns>
        /// The list of objects to search.
        /// </returns>
        internal static IEnumerable<RichTextEntity> GetObjectsToSearch(EditorSurface editorSurface, int labelNumber, bool isDirectionForward)
        {
            var objectsToSearch = new List<RichTextEntity>();
            foreach (var region in editorSurface.Regions)
            {
                LabelContent content = region.LabelContents.Find(labelNumber);
                if (null != content)
                {
                    // Fields generated from wiremarks are left out of every search.
                    objectsToSearch.AddRange(content.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(x => x.IsWiremarkGenerated() == false));
                }
            }

            if (!isDirectionForward)
            {
                // Backward searches walk the same order reversed, so the last field of the last
                // region comes first.
                objectsToSearch.Reverse();
            }
            
            return objectsToSearch;
        }

        /// <summary>
        /// Get the objects to search in next direction.
        /// </summary>
        /// <param name="editorSurface">
        /// The editor surface.
        /// </param>
        /// <param name="labelNumber">
        /// The label number.
        /// </param>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <returns>
        /// The list of objects to search through.
        /// </returns>
        internal static IEnumerable<RichTextEntity> GetObjectsToSearchNext(EditorSurface editorSurface, int labelNumber, SearchPosition position)
        {
            // On any label other than the one holding the position, every field is searched from
            // the start.
            if (position == null || labelNumber != position.LabelNumber)
            {
                return GetObjectsToSearch(editorSurface, labelNumber, true);
            }

            var objectsToSearch = new List<RichTextEntity>();
            // This is always false here, since a null position has already returned above.
            var foundLastRichTextEntity = position == null;

            foreach (var region in editorSurface.Regions)
            {
                LabelContent content = region.LabelContents.Find(labelNumber);
                if (null != content)
                {
                    foreach (UDF.EntityBase currentEntity in content.LabelEntities.GetNonContainerEntities())
                    {
                        if (currentEntity is RichTextEntity richTextEntity && 
                            richTextEntity.IsWiremarkGenerated() == false)
                        {
                            // The field holding the position is included and fields before it are
                            // skipped; FindNext then searches that field only after its start
                            // index.
                            if (!foundLastRichTextEntity && currentEntity.ID == position.EntityId)
                            {
                                foundLastRichTextEntity = true;
                                objectsToSearch.Add(richTextEntity);
                            }
                            else if (position.EntityId == Guid.Empty)
                            {
                                // This means that either we are starting the search from the beginning or the user has deleted the

                                // textfield that we are searching from.
                                objectsToSearch.Add(richTextEntity);
                            }
                            else if (foundLastRichTextEntity)
                            {
                                objectsToSearch.Add(richTextEntity);
                            }
                        }
                    }
                }
            }

            return objectsToSearch;
        }

        /// <summary>
        /// Get the objects to search on previous direction.
        /// </summary>
        /// <param name="editorSurface">
        /// The editor surface.
        /// </param>
        /// <param name="labelNumber">
        /// The label number.
        /// </param>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <returns>
        /// The list of objects to search.
        /// </returns>
        internal static IEnumerable<RichTextEntity> GetObjectsToSearchPrevious(EditorSurface editorSurface, int labelNumber, SearchPosition position)
        {
            if (position == null || labelNumber != position.LabelNumber)
            {
                return GetObjectsToSearch(editorSurface, labelNumber, false);
            }

            var objectsToSearch = new List<RichTextEntity>();
            var foundLastRichTextEntity = position == null;

            foreach (var region in editorSurface.Regions)
            {
                LabelContent content = region.LabelContents.Find(labelNumber);
                if (null != content)
                {
                    foreach (UDF.EntityBase currentEntity in content.LabelEntities.GetNonContainerEntities())
                    {
                        if (currentEntity is RichTextEntity richTextEntity && richTextEntity.IsWiremarkGenerated() == false)
                        {
                            // Fields are collected up to and including the one holding the
                            // position; the break ends only the current region's loop, and later
                            // regions add nothing because the flag is set.
                            if (!foundLastRichTextEntity && currentEntity.ID == position.EntityId)
                            {
                                foundLastRichTextEntity = true;
                                objectsToSearch.Add(richTextEntity);
                                break;
                            }
                            else if (!foundLastRichTextEntity)
                            {
                                objectsToSearch.Add(richTextEntity);
                            }
                        }
                    }
                }
            }

            // Reversing puts the position's own field first, followed by the fields before it in
            // reverse order.
            objectsToSearch.Reverse();
            return objectsToSearch;
        }

        /// <summary>
        /// Finds the previous specified string.
        /// </summary>
        /// <param name="editorSurface">
        /// Editor Surface.
        /// </param>
        /// <param name="stringToSearch">
        /// The entered in string to find.
        /// </param>
        /// <param name="matchCase">
        /// should we match the case of the entered in text?
        /// </param>
        /// <param name="position">
        /// Position information for the location in the richTextEntity that the search will begin in.   
        /// </param>
        /// <returns>
        /// The class <see cref="SearchPosition"/> that has been found.
        /// </returns>
        internal static SearchPosition FindPrevious(EditorSurface editorSurface, string stringToSearch, bool matchCase, SearchPosition position)
        {
            // This starting value is always overwritten below.
            int labelNumber = editorSurface.TotalNumberOfPrintableLabels;

            // No labels have been selected by the user, so auto select the first label
            if (editorSurface.SelectedLabelSurfaceNumbers.Count == 0)
            {
                // Picking a label here makes sure the selected label list has an entry to read
                // further down.
                editorSurface.SelectFirstLabelSurface();
            }

            if (position != null)
            {
                // This is for when a replace has been called, this needs to be done to keep track of what label you are currently on. 
                labelNumber = position.LabelNumber;
            }
            else
            {
                labelNumber = editorSurface.SelectedLabelSurfaceNumbers[0];
            }

            // The walk goes down to label 0 inclusive and returns null when nothing is found
            // before it.
            for (int currentLabel = labelNumber; currentLabel > -1; currentLabel--)
            {
                foreach (RichTextEntity currentEntity in GetObjectsToSearchPrevious(editorSurface, currentLabel, position))
                {
                    if (position != null && currentLabel == position.LabelNumber && currentEntity.ID == position.EntityId)
                    {
                        RichTextRange currentRange = new RichTextRange(currentEntity.Value.DocumentStart, currentEntity.Value.DocumentEnd);
                        string copy = currentRange.Text;

                        // starts at -1 to offset if the user types in the same string twice in a row it will select the string the cursor is currently on. 
                        if (position.StartIndex - 1 >= 0 && position.StartIndex <= copy.Length - 1)
                        {
                            if (!matchCase)
                            {
                                // Case is ignored by upper-casing both sides; the upper-cased
                                // search string is then kept for the remaining fields.
                                copy = copy.ToUpper();
                                stringToSearch = stringToSearch.ToUpper();
                            }

                            // LastIndexOf from StartIndex - 1 finds the nearest match at or before
                            // that index; with the text "abab", StartIndex 2 and find "ab", it
                            // returns 0.
                            if (stringToSearch != string.Empty && copy.LastIndexOf(stringToSearch, (position.StartIndex - 1)) >= 0)
                            {
                                return new SearchPosition(editorSurface, currentLabel, currentEntity, copy.LastIndexOf(stringToSearch, position.StartIndex - 1));
                            }
                        }
                    }
                    else
                    {
                        string copy = new RichTextRange(currentEntity.Value.DocumentStart, currentEntity.Value.DocumentEnd).Text;

                        if (!matchCase)
                        {
                            copy = copy.ToUpper();
                            stringToSearch = stringToSearch.ToUpper();
                        }

                        // The last condition in the following statement is to check that the find value is empty and you didn't replace the previous string with
                        // an empty string. If the user wants to actually just remove a string but leave the TextElement class new argument would need to be made to 
                        // indicate the field should not be skipped over. 
                        if ((stringToSearch != string.Empty && copy.Contains(stringToSearch)) ||
                            (stringToSearch == string.Empty && copy == string.Empty && !editorSurface.IsLineMode))
                        {
                            return new SearchPosition(editorSurface, currentLabel, currentEntity, copy.LastIndexOf(stringToSearch));
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the next specified string.
        /// </summary>
        /// <param name="editorSurface">
        /// Editor Surface.
        /// </param>
        /// <param name="stringToSearch">
        /// The entered in string to find.
        /// </param>
        /// <param name="matchCase">
        /// Should we match the case?
        /// </param>
        /// <param name="position">
        /// Position information for the location in the Richtext that the search will begin in.
        /// </param>
        /// <returns>
        /// The class <see cref="SearchPosition"/> that has been found.
        /// </returns>
        internal static SearchPosition FindNext(EditorSurface editorSurface, string stringToSearch, bool matchCase, SearchPosition position)
        {
            // With no position the search starts at label 0.
            int labelNumber = 0;

            if (position != null)
            {
                labelNumber = position.LabelNumber;
            }

            for (int currentLabel = labelNumber; currentLabel < editorSurface.TotalNumberOfPrintableLabels; currentLabel++)
            {
                foreach (RichTextEntity currentEntity in GetObjectsToSearchNext(editorSurface, currentLabel, position))
                {
                    if (position != null && currentLabel == position.LabelNumber && currentEntity.ID == position.EntityId)
                    {
                        RichTextRange currentRange = new RichTextRange(currentEntity.Value.DocumentStart, currentEntity.Value.DocumentEnd);
                        string copy = currentRange.Text;

                        // The same bounds as the backward search apply, so a position at index 0
                        // or at the end of the text moves on to the next field.
                        if (position.StartIndex - 1 >= 0 && position.StartIndex <= copy.Length - 1)
                        {

                            if (!matchCase)
                            {
                                copy = copy.ToUpper();
                                stringToSearch = stringToSearch.ToUpper();
                            }

                            // IndexOf starts at StartIndex rather than after it, so the caller has
                            // to move the position past the previous match or the same match is
                            // found again.
                            if (stringToSearch != string.Empty && copy.IndexOf(stringToSearch, position.StartIndex) >= 0)
                            {
                                int startIndex = copy.IndexOf(stringToSearch, position.StartIndex);
                                return new SearchPosition(editorSurface, currentLabel, currentEntity, startIndex);
                            }
                        }
                    }
                    else
                    {
                        string copy = new RichTextRange(currentEntity.Value.DocumentStart, currentEntity.Value.DocumentEnd).Text;

                        if (!matchCase)
                        {
                            copy = copy.ToUpper();
                            stringToSearch = stringToSearch.ToUpper();
                        }

                        // The last condition in the following statement is to check that the find value is empty and you didn't replace the previous string with
                        // an empty string. If the user wants to actually just remove a string but leave the TextElement class new argument would need to be made to 
                        // indicate the field should not be skipped over. 
                        if ((stringToSearch != string.Empty && copy.Contains(stringToSearch)) ||
                            (stringToSearch == string.Empty && copy == string.Empty && !editorSurface.IsLineMode))
                        {
                            // For an empty find string on an empty field, IndexOf returns 0.
                            int startIndex = copy.IndexOf(stringToSearch);
                            return new SearchPosition(editorSurface, currentLabel, currentEntity, startIndex);
                        }
                    }
                }
            }

            // Reaching this return means that the end of the textfields on the label have been reached search will continue on the next label
            // if this function has been called on the last label. 
            return null;
        }

        /// <summary>
        /// Replaces the next occurrence of the string.
        /// </summary>
        /// <remarks>The given search string will be replaced, and then the search is re-done to find the next of those strings in the label</remarks>        
        /// <param name="editorSurface">
        /// The editor surface.
        /// </param>
        /// <param name="find">
        /// The entered in string to find.
        /// </param>
        /// <param name="replace">
        /// The entered in string to replace with.
        /// </param>
        /// <param name="matchCase">
        /// Determines if the replace is case sensitive or not
        /// </param>
        /// <param name="position">
        /// Position information for the location in the richTextEntity that the search will begin in.
        /// </param>
        /// <param name="replaceCurrentSelection">
        /// The replace Current Selection Flag
        /// </param>
        /// <returns>
        /// The next <see cref="SearchPosition"/>
        /// </returns>
        internal static SearchPosition ReplaceNext(EditorSurface editorSurface, string find, string replace, bool matchCase, SearchPosition position, bool replaceCurrentSelection)
        {
            RichTextDocument editedRichText;

            // When no current selection is replaced, the next match is found first and replaced at
            // once.
            if (!replaceCurrentSelection)
            {
                position = FindNext(editorSurface, find, matchCase, position);
            }
            else
            {
                // The stored document may be stale after earlier edits, so it is looked up again
                // by entity ID; a deleted entity ends the replace with null.
                position.EditorSurface = editorSurface;
                RichTextEntity currentRichText = GetRichText(position);

                if (currentRichText == null)
                {
                    // This can occur if the entity has been deleted
                    return null;
                }

                position.Document = currentRichText.Value;
                // The index is moved back by one before the replace, which moves the point where
                // the replace starts.
                position.StartIndex--;
            }

            editedRichText = null;
            if (position != null)
            {
                // The document is cloned before the edit so the undo item holds the text as it was
                // before.
                editedRichText = position.Document.Clone();
                RichTextEntity currentRichText = GetRichText(position);
                ReplaceTextAt(find, replace, position, currentRichText.IsVerticalInputEnabled);
                editorSurface.PushUndoItem(new ShapeTextChangedHistoryItem(
                    currentRichText,
                    editedRichText, 
                    currentRichText.Value.Clone(),
                    position.LabelNumber));
            }

            return position;
        }

        /// <summary>
        /// The replace previous.
        /// </summary>
        /// <param name="editorSurface">
        /// The editor surface.
        /// </param>
        /// <param name="find">
        /// The entered in string to find.
        /// </param>
        /// <param name="replace">
        /// The entered in string to replace with.
        /// </param>
        /// <param name="matchCase">
        /// Determines if the replace is case sensitive or not
        /// </param>
        /// <param name="position">
        /// Position information for the location in the richTextEntity that the search will begin in.
        /// </param>
        /// <param name="replaceCurrentSelection">
        /// The replace Current Selection Flag
        /// </param>
        /// <returns>
        /// The <see cref="SearchPosition"/> of the found text.
        /// </returns>
        internal static SearchPosition ReplacePrevious(EditorSurface editorSurface, string find, string replace, bool matchCase, SearchPosition position, bool replaceCurrentSelection)
        {
            RichTextDocument editedRichText;

            if (!replaceCurrentSelection)
            {
                position = FindPrevious(editorSurface, find, matchCase, position);
            }
            else
            {
                position.EditorSurface = editorSurface;
                RichTextEntity currentRichText = GetRichText(position);
                if (currentRichText == null)
                {
                    // This can occur if the entity has been deleted
                    return null;
                }

                position.Document = currentRichText.Value;
                string findString = find;
                // Backward positions are moved back by the find length minus one; with find "abc"
                // and StartIndex 5, the index becomes 3.
                position.StartIndex = position.StartIndex - (findString.Length - 1);
            }

            editedRichText = null;
            if (position != null)
            {
                editedRichText = position.Document.Clone();
                RichTextEntity currentEntity = GetRichText(position);
                ReplaceTextAt(find, replace, position, currentEntity.IsVerticalInputEnabled);
                editorSurface.PushUndoItem(new ShapeTextChangedHistoryItem(
                    currentEntity, 
                    editedRichText, 
                    currentEntity.Value.Clone(),
                    position.LabelNumber));
            }

            return position;
        }

        /// <summary>
        /// Replaces the found text at the given position.
        /// </summary>
        /// <param name="findString">
        /// The entered in string to find.
        /// </param>
        /// <param name="replaceString">
        /// The entered in string to replace with.
        /// </param>
        /// <param name="position">
        /// Position information for the location in the richTextEntity that the search will begin in.
        /// </param>
        /// <param name="isVerticalInputEnabled">
        /// The is vertical input enabled.
        /// </param>
        internal static void ReplaceTextAt(string findString, string replaceString, SearchPosition position, bool isVerticalInputEnabled)
        {
            // A null position means nothing was found, so nothing is replaced.
            if (position == null)
            {
                return;
            }

            bool replaced = false;
            int length = findString.Length;

            int counter = 0;
            var paragraphsToRemove = new List<int>();
            foreach (UDF.RichTextParagraph paragraph in position.Document.Paragraphs)
            {
                // Once every character of the match has been removed, the remaining paragraphs are
                // skipped.
                if (length == 0 && findString != string.Empty)
                {
                    break;
                }

                // This is recorded before editing so that only paragraphs emptied by this replace
                // are removed, and paragraphs that were already blank stay.
                bool originallyEmpty = !paragraph.Runs.Any(run => !string.IsNullOrEmpty(run.Text));

                foreach (UDF.RichTextRun run in paragraph.Runs)
                {
                    // With an empty find string, only a first run that is empty is filled; a
                    // non-empty first run skips the rest of that paragraph.
                    if (findString == string.Empty)
                    {
                        if (run.Text == string.Empty)
                        {
                            // This is the empty field so must replace this run with the replaceString. 
                            run.Text = replaceString;

                            // Removing all the other paragraphs but the first. This is what happens in the binding 
                            // class when the text is set to "". 
                            while (position.Document.Paragraphs.Count > 1)
                            {
                                // Only the first paragraph is kept once the empty field has been
                                // filled.
                                position.Document.Paragraphs.Remove(position.Document.Paragraphs[1]);
                            }

                            return;
                        }

                        counter += run.Text.Length;
                        break;
                    }

                    if (length == 0)
                    {
                        break;
                    }

                    int runLength = run.Text.Length;
                    // Runs are walked with a running character offset until the one holding
                    // StartIndex; a match that crosses runs takes its remaining characters from
                    // the following runs.
                    if (counter + runLength > position.StartIndex)
                    {
                        // Means that we have at least reached a point in the richtext where there is a match
                        // and need to use this run to either remove chars or replace chars, Of course there is the chance
                        // this will split into multiple Runs so check all Run Text objects in the RichTextEntity. 
                        int charIndex = position.StartIndex - counter;
                        // In later runs the start falls before the run, so it is clamped to 0 to
                        // remove from the run's beginning.
                        charIndex = Math.Max(charIndex, 0);
                        int charsAfterStartpoint = runLength - charIndex;
                        // With a run of length 4, charIndex 2 and a find length of 5, 2 characters
                        // are removed here and 3 are left for the next runs.
                        int charsToAffect = charsAfterStartpoint >= length ? length : charsAfterStartpoint;
                        run.Text = run.Text.Remove(charIndex, charsToAffect);
                        length -= charsToAffect;

                        if (!replaced)
                        {
                            // The replacement is inserted only once, into the first run affected,
                            // at the spot where the match began.
                            replaced = true;
                            run.Text = run.Text.Insert(charIndex, replaceString);
                        }
                    }

                    counter += runLength;
                }

                // The range text puts a line break between paragraphs, so the offset and the
                // characters left to remove count it too.
                counter += RichTextDocument.NewLine.Length;
                if (replaced)
                {
                    length = Math.Max(length - RichTextDocument.NewLine.Length, 0);
                }

                if (!originallyEmpty && !paragraph.Runs.Any(run => !string.IsNullOrEmpty(run.Text)))
                {
                    paragraphsToRemove.Add(position.Document.Paragraphs.IndexOf(paragraph));
                }
            }

            // Only vertical fields drop the paragraphs emptied by the replace, because each of
            // their characters sits on its own line.
            if (isVerticalInputEnabled)
            {
                counter = 0;
                foreach (var paraIndex in paragraphsToRemove)
                {
                    // The indexes were stored in ascending order, so each earlier removal moves
                    // later indexes down by one, which the counter makes up for.
                    position.Document.Paragraphs.RemoveAt(paraIndex - counter);
                    counter++;
                }
            }
        }

        /// <summary>
        /// Convienence method for Initializing the Position/
        /// </summary>
        /// <param name="editorSurface">Editor Surface</param>
        /// <param name="currentLabel">the current label to search</param>
        /// <param name="entity">the entity to search</param>
        /// <param name="startIndex">The Starting Index</param>
        /// <returns>The Searching/Editing position <see cref="SearchPosition"/></returns>
        private static SearchPosition InitializePosition(EditorSurface editorSurface, int currentLabel, RichTextEntity entity, int startIndex)
        {
            // This builds the same position as the constructor that takes an entity.
            SearchPosition position = new SearchPosition()
            {
                LabelNumber = currentLabel,
                EntityId = entity.ID,
                StartIndex = startIndex,
                Document = entity.Value,
                EditorSurface = editorSurface
            };
            return position;
        }
    }
}
