/*
 * Models an editable string with a caret and a selection, for input fields where a subclass
 * decides which text is acceptable. Each public edit (insert, delete, backspace, clear, set)
 * computes a candidate text and caret from the current state and hands them to TrySetValues.
 * TrySetValues wraps them in a FormattedStringData, lets VerifyString reject them, runs
 * NormalizeString on them if IsNormalizedAfterChange is set, and only then copies them back.
 * Delete and backspace leave the text untouched whenever the removed span would include the
 * current UI culture's decimal separator. A false result means VerifyString rejected the edit, and
 * Text and the selection keep their previous values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UI.Common.ExtendedControls.FormattedStrings
{
    public class FormattedString


    {
        public string Text { get; private set; }
        public int CaretPosition { get; private set; }
        public int SelectionLength { get; private set; }
        public bool IsNormalizedAfterChange { get; set; }
        public bool IsEmptyValuesAllowed { get; set; }
/// <summary>
/// Substituted for a null or empty value when IsEmptyValuesAllowed is false; TrySetValues also
/// reads its Length, so it has to be set before such a value arrives.
/// </summary>
protected string DefaultValue { get; set; }

        public FormattedString(string text, int caretPosition, int selectionLength, bool normalizeAfterChange)
        {
            this.Text = text;
            this.CaretPosition = caretPosition;
            this.SelectionLength = selectionLength;
            this.IsNormalizedAfterChange = normalizeAfterChange;
        }

        /// <summary>
        /// Hook run before an insertion that returns the text actually to insert and the caret to
        /// insert at. The base returns the input unchanged and keeps the caret; an empty result
        /// makes TryInsertSubstring report success without editing.
        /// </summary>
        protected virtual string NormalizeInsertion(string insertion, out int caretPosition)
        {
            caretPosition = this.CaretPosition;
            return insertion;
        }

        /// <summary>
        /// Returning false rejects the candidate edit, and nothing is written back.
        /// </summary>
        protected virtual bool VerifyString(FormattedStringData data) { return true; }
        /// <summary>
        /// May change text, caret and selection in place; it only runs after VerifyString has
        /// passed and when IsNormalizedAfterChange is set.
        /// </summary>
        protected virtual void NormalizeString(FormattedStringData data) { }

        /// <summary>
        /// Mutable working copy of text, caret and selection that the hooks inspect and edit before
        /// it is committed.
        /// </summary>
        protected class FormattedStringData
        {
            public string Text { get; set; }
            public int CaretPosition { get; set; }
            public int SelectionLength { get; set; }

            public FormattedStringData(string text, int caretPosition, int selectionLength)
            {
                this.Text = text;
                this.CaretPosition = caretPosition;
                this.SelectionLength = selectionLength;
            }

            public void WriteTo(FormattedString target)
            {
                target.Text = this.Text;
                target.CaretPosition = this.CaretPosition;
                target.SelectionLength = this.SelectionLength;
            }

            /// <summary>
            /// Keeps caret and selection on the same characters: the caret shifts right only when
            /// it lies after the insertion point, and the selection grows only when the point falls
            /// strictly inside it. Example: with caret 2 and selection 3 covering indices 2 to 4,
            /// inserting at 3 gives selection 4, while inserting at 2 changes neither. Position may
            /// equal Text.Length to append.
            /// </summary>
            public void InsertCharacter(char c, int position)
            {
                if (position < 0 || position > Text.Length)
                    throw new ArgumentOutOfRangeException();

                Text = Text.Insert(position, new string(c, 1));
                if (CaretPosition > position)
                    CaretPosition++;

                if (CaretPosition < position && CaretPosition + SelectionLength > position)
                    SelectionLength++;
            }

            /// <summary>
            /// A removal before the caret moves the caret left; otherwise a removal inside the
            /// selection shrinks it. Example: "abcd" with caret 1 and selection 2 covering "bc";
            /// removing index 2 gives "abd", caret 1, selection 1. Position must be a valid index,
            /// so an empty Text always throws.
            /// </summary>
            public void RemoveCharacter(int position)
            {
                if (position < 0 || position > Text.Length - 1)
                    throw new ArgumentOutOfRangeException();

                Text = Text.Remove(position, 1);
                if (CaretPosition > position)
                    CaretPosition--;

                else if (CaretPosition + SelectionLength > position)
                    SelectionLength--;
            }
        }

        private bool TrySetValues(string text, int caretPosition)
        {
            // Every committed edit collapses the selection to zero, except in the default-value
            // case below.
            int selectionLength = 0;

            //This block is provided for "new users, who will have a string set to empty by default and won't
            //otherwise have a value to input over."  This sets the parameters of the class to the default
            //strings so that the process works normally.  The caret is set to 0 so that any inserted data moves
            //the caret to the last character inserted and the selection length is set to the length of the default
            //string so that the first input will overwrite the default string
            if (String.IsNullOrEmpty(text) && !IsEmptyValuesAllowed)
            {
                text = DefaultValue;
                caretPosition = 0;
                selectionLength = DefaultValue.Length;
            }

            FormattedStringData data = new FormattedStringData(text, caretPosition, selectionLength);

            if (!VerifyString(data))
                return false;

            if (IsNormalizedAfterChange)
                NormalizeString(data);

            SetFrom(data);
            return true;
        }

        private void SetFrom(FormattedStringData newData)
        {
            this.Text = newData.Text;
            this.CaretPosition = newData.CaretPosition;
            this.SelectionLength = newData.SelectionLength;
        }

        /// <summary>
        /// With empty values disallowed, clearing shows DefaultValue fully selected instead of an
        /// empty string.
        /// </summary>
        public bool TryClear()
        {
            return TrySetValues(String.Empty, 0);
        }

        public bool TryInsertSubstring(string substring)
        {
            int caretPosition = this.CaretPosition;
            string insertable = this.NormalizeInsertion(substring, out caretPosition);
            this.CaretPosition = caretPosition; //must be done before any early outs

            if (insertable.Length == 0)
                return true;

            // Replaces the selection with the insertion and puts the caret after it. Example:
            // "1234" with caret 1 and selection 2 becomes "14" and then "194", with caret 2.
            string newText = this.Text.Remove(this.CaretPosition, this.SelectionLength).Insert(this.CaretPosition, insertable);
            int newCaretPosition = this.CaretPosition + insertable.Length;

            return TrySetValues(newText, newCaretPosition);
        }

        public bool TryExecuteDelete()
        {
            // With the caret at the end, nothing follows it, so there is nothing to delete and
            // success is reported.
            if (this.CaretPosition == this.Text.Length)
                return true;

            string newText = this.Text;
            // Takes the selection, or one character after the caret when nothing is selected. With
            // "." as separator, "12.5" with caret 2 would lose the "." so the text is left as it
            // is. The caret never moves on delete.
            if (!(this.Text.Substring(this.CaretPosition, Math.Max(1, this.SelectionLength)).Contains(System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator)))
            {
                newText = this.Text.Remove(this.CaretPosition, Math.Max(1, this.SelectionLength));
            }
            else
            {
                return true; //deleted part of the decimal, no need to normalize
            }

            return TrySetValues(newText, this.CaretPosition);
        }

        /// <summary>
        /// A selection is removed with the caret left at its start; otherwise the character before
        /// the caret goes and the caret moves back one. Example: "12.5" with caret 4 becomes "12."
        /// with caret 3; a second press would hit the separator, so nothing changes.
        /// </summary>
        public bool TryExecuteBackspace()
        {
            string newText = this.Text;
            if (this.SelectionLength > 0)
            {
                if (!(this.Text.Substring(this.CaretPosition, this.SelectionLength).Contains(System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator)))
                {
                    newText = this.Text.Remove(this.CaretPosition, this.SelectionLength);
                }
                else
                {
                    return true; //deleted part of the decimal, no need to normalize
                }

                return TrySetValues(newText, this.CaretPosition);
            }
            else if (this.CaretPosition == 0)
                return true;


            int toBeRemoved = this.CaretPosition - 1;
            if (!(System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator.Equals(this.Text[toBeRemoved].ToString())))
            {
                newText = this.Text.Remove(toBeRemoved, 1);
            }
            else
            {
                return true;
            }

            return TrySetValues(newText, toBeRemoved);
        }

        /// <summary>
        /// Replaces the whole text with the caret at the start; an empty value falls back to
        /// DefaultValue just as TryClear does.
        /// </summary>
        public bool TrySetText(string newText)
        {
            return TrySetValues(newText, 0);
        }
    }
}
