/*
 * Runs find and replace over the label entities of the EditorControl supplied through an inherited
 * attached property, and keeps a list box of matches in step with that editor. UpdateFindMatches
 * rebuilds two parallel lists from EditorSurface.FindAll: display strings in FindList, and
 * (position, string) pairs in _currentFindList. Every handler uses the list box's SelectedIndex
 * directly as an index into _currentFindList, so both lists are always cleared and appended
 * together. The step buttons remember the neighbouring match before a refresh, re-run the search,
 * then reselect that match by EntityId and StartIndex, wrapping at either end. Changing the
 * selection moves the editor to that match's label and shape.
 */
using TORVOVO.Common.Components.Commands;
using PrintEngine.Common.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for FindAndReplaceControl.xaml
    /// </summary>
    public partial class FindAndReplaceControl : UserControl
    {
        /// <summary>
        /// Registered as attached with Inherits set, so an EditorControl set on an ancestor reaches
        /// this control; the find, replace and selection handlers all dereference
        /// EditorControl.EditorSurface and need it set before any button is used.
        /// </summary>
        public static readonly DependencyProperty EditorControlProperty = DependencyProperty.RegisterAttached(
    "EditorControl", typeof(EditorControl), typeof(FindAndReplaceControl),
    new FrameworkPropertyMetadata { Inherits = true });

        /// <summary>
        /// Defaults to false and is recomputed by FindOrReplaceTextChanged on each edit of either
        /// text box.
        /// </summary>
        public static readonly DependencyProperty IsReplaceEnabledProperty = DependencyProperty.Register(
                "IsReplaceEnabled",
                typeof(bool),
                typeof(FindAndReplaceControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Display strings shown to the user, rebuilt by UpdateFindMatches; the same strings are
        /// paired in _currentFindList at the same index.
        /// </summary>
        private readonly ObservableCollection<string> _findList;
        /// <summary>
        /// Pairs each match position with its display string; Item1 gives the label number, entity
        /// id and start index the navigation code needs.
        /// </summary>
        private List<Tuple<FindAndReplacePosition, string>> _currentFindList = new List<Tuple<FindAndReplacePosition, string>>();

        private ICommand _findNextMatchingItemCommand;
        private ICommand _replaceNextMatchingItemCommand;

        public FindAndReplaceControl()
        {
            _findList = new ObservableCollection<string>();

            // The commands wrap the forward find and forward replace handlers and are assigned
            // before InitializeComponent, so they already exist while the XAML loads.
            FindNextMatchingItemCommand = new RelayCommand(FindNextMatchingItemExecuted);
            ReplaceNextMatchingItemCommand = new RelayCommand(ReplaceNextMatchingItemExecuted);

            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand FindNextMatchingItemCommand
        {
            get
            {
                return _findNextMatchingItemCommand;
            }
            set
            {
                // Assigning the same command reference again returns early and raises no
                // notification.
                if (value == _findNextMatchingItemCommand)
                {
                    return;
                }

                _findNextMatchingItemCommand = value;
                NotifyPropertyChanged(nameof(FindNextMatchingItemCommand));
            }
        }

        public ICommand ReplaceNextMatchingItemCommand
        {
            get
            {
                return _replaceNextMatchingItemCommand;
            }
            set
            {
                if (value == _replaceNextMatchingItemCommand)
                {
                    return;
                }

                _replaceNextMatchingItemCommand = value;
                NotifyPropertyChanged(nameof(ReplaceNextMatchingItemCommand));
            }
        }

        public EditorControl EditorControl
        {
            get { return (EditorControl)GetValue(EditorControlProperty); }
            set { this.SetValue(EditorControlProperty, value); }
        }

        public ObservableCollection<string> FindList
        {
            get
            {
                return _findList;
            }
        }

        public bool IsReplaceEnabled
        {
            get { return (bool)GetValue(IsReplaceEnabledProperty); }
            set { SetValue(IsReplaceEnabledProperty, value); }
        }

        /// <summary>
        /// Linear scan for the first match on the given label. Example: matches on labels 0, 2, 2
        /// with label 2 selected gives index 1; label 5 matches nothing and falls through to index
        /// 0.
        /// </summary>
        private void SelectFirstInstanceOnSelectedLabel(int selectedLabelNumber)
        {
            int index = 0;
            foreach (Tuple<FindAndReplacePosition, string> item in _currentFindList)
            {
                if (item.Item1.LabelNumber == selectedLabelNumber)
                {
                    FindAndReplaceListBox.SelectedIndex = index;
                    return;
                }

                index++;
            }

            //Else select the first item
            FindAndReplaceListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Replace operations need both the search text and the replacement to pass the IsValid
        /// extension check.
        /// </summary>
        private bool AreTextBoxesValid()
        {
            if (FindTextBox.Text.IsValid() && ReplaceTextBox.Text.IsValid())
            {
                return true;
            }

            return false;
        }

        // Find and replace events
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        private void ForwardsFindButton_Click(object sender, RoutedEventArgs e)
        {
            if (!FindTextBox.Text.IsValid())
            {
                return;
            }

            // Read before RecreateLabelSurfaces runs; FirstOrDefault yields 0 when no label is
            // selected, so the first label becomes the fallback.
            int selectedLabelNumber = EditorControl.EditorSurface.SelectedLabelSurfaceNumbers.FirstOrDefault();

            EditorControl.EditorSurface.RecreateLabelSurfaces();

            // The last entry is selected, so the search is refreshed and selection wraps to the
            // first match.
            if (_currentFindList.Count - 1 == FindAndReplaceListBox.SelectedIndex && FindAndReplaceListBox.SelectedIndex != -1)
            {
                UpdateFindMatches();

                if (_currentFindList.Count != 0)
                {
                    FindAndReplaceListBox.SelectedIndex = 0;
                }
            }
            else
            {
                if (FindAndReplaceListBox.SelectedIndex == -1)
                {
                    // Nothing selected yet: the results area is shown, the list filled, and the
                    // first match on the current label selected.
                    ShowListBox(selectedLabelNumber);
                    return;
                }

                // The following match is captured before UpdateFindMatches clears
                // _currentFindList, because indices can shift once the search is re-run.
                FindAndReplacePosition nextItem = _currentFindList[FindAndReplaceListBox.SelectedIndex + 1].Item1;
                UpdateFindMatches();
                int index = 0;

                // Update the listbox highlighted item
                foreach (Tuple<FindAndReplacePosition, string> item in _currentFindList)
                {
                    if (item.Item1.EntityId == nextItem.EntityId && item.Item1.StartIndex == nextItem.StartIndex)
                    {
                        FindAndReplaceListBox.SelectedIndex = index;

                        return;
                    }

                    index++;
                }

                // Reached when the remembered match no longer exists after the refresh.
                SelectFirstInstanceOnSelectedLabel(selectedLabelNumber);
            }
        }

        private void BackwardsFindButton_Click(object sender, RoutedEventArgs e)
        {
            if (!FindTextBox.Text.IsValid())
            {
                return;
            }

            // As in the forward search, the label number is read first and falls back to 0 when
            // nothing is selected.
            int selectedLabelNumber = EditorControl.EditorSurface.SelectedLabelSurfaceNumbers.FirstOrDefault();
            EditorControl.EditorSurface.RecreateLabelSurfaces();

            // If we already have hit the beginning of the list, go to the end
            // Else move up one item
            if (FindAndReplaceListBox.SelectedIndex == 0)
            {
                UpdateFindMatches();

                if (_currentFindList.Count != 0)
                {
                    // Wraps to the last entry; _findList and _currentFindList always have equal
                    // counts because UpdateFindMatches adds to both together.
                    FindAndReplaceListBox.SelectedIndex = _findList.Count - 1;
                }

                return;
            }
            else
            {
                if (FindAndReplaceListBox.SelectedIndex == -1)
                {
                    ShowListBox(selectedLabelNumber);
                    return;
                }

                // Save the current previous item
                FindAndReplacePosition previousItem = _currentFindList[FindAndReplaceListBox.SelectedIndex - 1].Item1;

                // The previous match was remembered above so it can be found again after the
                // rebuild.
                UpdateFindMatches();
                int index = 0;

                // Update the listbox highlighted item
                foreach (Tuple<FindAndReplacePosition, string> item in _currentFindList)
                {
                    if (item.Item1.EntityId == previousItem.EntityId && item.Item1.StartIndex == previousItem.StartIndex)
                    {
                        FindAndReplaceListBox.SelectedIndex = index;
                        return;
                    }

                    index++;
                }

                SelectFirstInstanceOnSelectedLabel(selectedLabelNumber);
            }
        }

        private void UpdateFindMatches()
        {
            if (!FindTextBox.Text.IsValid())
            {
                return;
            }

            // Case sensitivity follows the check box; the result is counted before filtering, so
            // the match total can include finds that get no list entry below.
            IEnumerable<FindAndReplacePosition> finds = EditorControl.EditorSurface.FindAll(FindTextBox.Text, CaseSensitiveCheckBox.IsChecked.Value);

            // Picks singular only for exactly one: 0 gives "0 matches", 1 gives "1 match", 3 gives
            // "3 matches".
            if (finds.Count() > 1 || finds.Count() == 0)
            {
                MatchesTextBlock.Text = finds.Count().ToString() + " matches";
            }
            else
            {
                MatchesTextBlock.Text = finds.Count().ToString() + " match";
            }

            // The selection handler indexes _currentFindList, so it is detached while both lists
            // are emptied and reattached before new entries are added.
            FindAndReplaceListBox.SelectionChanged -= FindAndReplaceListBox_SelectionChanged;
            FindList.Clear();
            _currentFindList.Clear();
            FindAndReplaceListBox.SelectionChanged += FindAndReplaceListBox_SelectionChanged;

            foreach (FindAndReplacePosition find in finds)
            {
                string textToAdd = null;

                // Only RichTextEntity finds produce text; any other entity leaves textToAdd null
                // and is left out of both lists.
                if (find.Entity != null)
                {
                    if (find.Entity is RichTextEntity)
                    {
                        textToAdd = ((RichTextEntity)find.Entity).Value.Text;
                    }

                    if (textToAdd.IsValid())
                    {
                        // Line breaks are removed so multi-line text fits one list row; the label
                        // number is shown one-based, so LabelNumber 0 displays as "Label 1: ...".
                        textToAdd = textToAdd.Replace("\r\n", string.Empty);
                        string newItem = "Label " + (find.LabelNumber + 1).ToString() + ": " + textToAdd;

                        FindList.Add(newItem);
                        // Appended in the same step as FindList so SelectedIndex stays valid for
                        // both.
                        _currentFindList.Add(new Tuple<FindAndReplacePosition, string>(find, newItem));
                    }
                }
            }

            // Hides the list when nothing matched; ShowListBox makes it visible again before its
            // next refresh.
            if (_currentFindList.Count == 0)
            {
                ListBoxGrid.Visibility = Visibility.Collapsed;
            }

            NotifyPropertyChanged(nameof(FindList));
        }

        private void ShowListBox(int labelToSelect)
        {
            // UpdateFindMatches will return if there's no matches so we have to show them here
            ResultsGrid.Visibility = Visibility.Visible;
            ListBoxGrid.Visibility = Visibility.Visible;

            UpdateFindMatches();
            SelectFirstInstanceOnSelectedLabel(labelToSelect);
        }

        /// <summary>
        /// Raises PropertyChanged for the named member and then forces a re-render with
        /// InvalidateVisual.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }

            InvalidateVisual();
        }

        private void ForwardReplaceButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing selected so we're just going to go find instead
            if (FindAndReplaceListBox.SelectedItem == null)
            {
                ForwardsFindButton_Click(sender, e);
                return;
            }

            // Checked after the null-selection fallback, so with nothing selected a forward find
            // still runs even if the replacement is empty.
            if (!AreTextBoxesValid())
            {
                return;
            }

            // Replace on Current Selected Find And Replace Entity
            FindAndReplacePosition nextItem = _currentFindList[FindAndReplaceListBox.SelectedIndex].Item1;
            // Replaces only at the selected position, not every occurrence.
            EditorControl.EditorSurface.ReplaceText(FindTextBox.Text, ReplaceTextBox.Text, nextItem, CaseSensitiveCheckBox.IsChecked.Value);

            // Re-run the find
            if ((_currentFindList.Count - 1 == FindAndReplaceListBox.SelectedIndex && FindAndReplaceListBox.SelectedIndex != -1) || _currentFindList.Count == 1)
            {
                // The last or only match was just replaced, so the search is rebuilt and selection
                // wraps to the start; with no matches left the label surfaces are rebuilt instead.
                UpdateFindMatches();

                // Select the next one in the list
                if (_currentFindList.Count != 0)
                {
                    FindAndReplaceListBox.SelectedIndex = 0;
                }
                else
                {
                    EditorControl.EditorSurface.RecreateLabelSurfaces();
                }
            }
            else
            {
                // The match after the replaced one is remembered so it can be reselected once the
                // list is rebuilt.
                FindAndReplacePosition itemToStopAt = _currentFindList[FindAndReplaceListBox.SelectedIndex + 1].Item1;

                // Update the found items so they reflect any changes made during the replace
                UpdateFindMatches();

                // Select the next item after the one we last clicked on
                int index = 0;
                // The loop does not stop on a hit, so if several entries share the same EntityId
                // and StartIndex the last one ends up selected.
                foreach (Tuple<FindAndReplacePosition, string> item in _currentFindList)
                {
                    if (item.Item1.EntityId == itemToStopAt.EntityId && item.Item1.StartIndex == itemToStopAt.StartIndex)
                    {
                        FindAndReplaceListBox.SelectedIndex = index;
                    }
                    index++;
                }
            }
        }

        private void BackwardsReplaceButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing selected so we're just going to go find instead
            if (FindAndReplaceListBox.SelectedItem == null)
            {
                BackwardsFindButton_Click(sender, e);
                return;
            }

            if (!AreTextBoxesValid())
            {
                return;
            }

            // Replace on Current Selected Find And Replace Entity
            FindAndReplacePosition nextItem = _currentFindList[FindAndReplaceListBox.SelectedIndex].Item1;
            // Mirrors the forward replace, working towards the start of the list.
            EditorControl.EditorSurface.ReplaceText(FindTextBox.Text, ReplaceTextBox.Text, nextItem, CaseSensitiveCheckBox.IsChecked.Value);

            // Re-run the find
            if (_currentFindList.Count == 1 || FindAndReplaceListBox.SelectedIndex == 0)
            {
                UpdateFindMatches();

                // Select the next one in the list
                if (_currentFindList.Count != 0)
                {
                    // Wraps to the last entry after replacing the first or only match.
                    FindAndReplaceListBox.SelectedIndex = _findList.Count - 1;
                }
            }
            else
            {
                // The match before the replaced one is remembered for reselection after the
                // refresh.
                FindAndReplacePosition itemToStopAt = _currentFindList[FindAndReplaceListBox.SelectedIndex - 1].Item1;

                // Update the found items so they reflect any changes made during the replace
                UpdateFindMatches();

                // Select the next item after the one we last clicked on
                int index = 0;
                foreach (Tuple<FindAndReplacePosition, string> item in _currentFindList)
                {
                    if (item.Item1.EntityId == itemToStopAt.EntityId && item.Item1.StartIndex == itemToStopAt.StartIndex)
                    {
                        FindAndReplaceListBox.SelectedIndex = index;
                    }
                    else
                    {
                        EditorControl.EditorSurface.RecreateLabelSurfaces();
                    }

                    index++;
                }
            }
        }

        private void ReplaceAllButton_Click(object sender, RoutedEventArgs e)
        {
            // If finds is already 0 there's nothing to do
            UpdateFindMatches();
            // The search is refreshed first so the count reflects the current label text.
            if (FindAndReplaceListBox.Items.Count == 0)
            {
                return;
            }

            if (!AreTextBoxesValid())
            {
                return;
            }

            // Selecting the last entry moves the editor to that match through the selection
            // handler before every occurrence is replaced.
            FindAndReplaceListBox.SelectedIndex = FindAndReplaceListBox.Items.Count - 1;
            EditorControl.EditorSurface.ReplaceAll(FindTextBox.Text, ReplaceTextBox.Text, CaseSensitiveCheckBox.IsChecked.Value);

            // Rebuilds the list and match count to show what remains after the replacement.
            UpdateFindMatches();
        }

        private void FindAndReplaceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against no selection and against an emptied list, because SelectedIndex is
            // used to index _currentFindList.
            if (FindAndReplaceListBox.SelectedIndex != -1 && _currentFindList.Count != 0)
            {
                FindAndReplacePosition item = _currentFindList[FindAndReplaceListBox.SelectedIndex].Item1;

                // Set the Selected Label
                EditorControl.EditorSurface.DeselectAllLabelSurfaces();
                // All labels are deselected first so only the matched label and its shape end up
                // selected.
                EditorControl.EditorSurface.GoToLabel(item.LabelNumber);

                EditorControl.EditorSurface.SelectShapeOnLabel(item.EntityId, item.LabelNumber);

                // Scroll the listbox down as needed
                FindAndReplaceListBox.ScrollIntoView(FindAndReplaceListBox.SelectedItem);
            }
        }

        private void FindOrReplaceTextChanged(object sender, TextChangedEventArgs e)
        {
            // Replace is enabled only while both the find and the replace boxes hold text.
            if (FindTextBox.Text != string.Empty && ReplaceTextBox.Text != string.Empty)
            {
                IsReplaceEnabled = true;
            }
            else
            {
                IsReplaceEnabled = false;
            }
        }

        private void FindNextMatchingItemExecuted(object obj)
        {
            // The click handler ignores its arguments, so this control and a fresh RoutedEventArgs
            // are passed only to fit its signature.
            ForwardsFindButton_Click(this, new RoutedEventArgs());
        }

        private void ReplaceNextMatchingItemExecuted(object obj)
        {
            ForwardReplaceButton_Click(this, new RoutedEventArgs());
        }

        public void SetFindAndReplaceKeyboardFocus()
        {
            // Returns quietly if the named text box has not been created yet.
            if (FindTextBox == null)
            {
                return;
            }

            if (FindTextBox.Visibility == Visibility.Visible)
            {
                // Focus is deferred at Input priority so pending higher-priority dispatcher work,
                // such as layout and rendering, runs before the text box takes focus.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate ()
                {
                    FindTextBox.Focusable = true;
                    Keyboard.Focus(FindTextBox);
                }));
            }
        }
    }
}
