// Written for the build: the dialog of the print page that lists the labels printed earlier from
// the same counter label file (from the counters history) so that some of them can be reprinted.
// Each row is one printed label: the time of the print and its label number.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    public class CounterReprintLabelsDialog : UserControl
    {
        private readonly ListBox _labelsList;
        private readonly Button _okButton;
        private readonly List<PrintedLabel> _printedLabels = new List<PrintedLabel>();

        public CounterReprintLabelsDialog()
        {
            _labelsList = new ListBox { SelectionMode = SelectionMode.Multiple, MinWidth = 320, MinHeight = 240, MaxHeight = 480, Margin = new Thickness(10) };
            _labelsList.SelectionChanged += (s, e) => CommandManager.InvalidateRequerySuggested();
            _okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new DockPanel();
            DockPanel.SetDock(_okButton, Dock.Bottom);
            panel.Children.Add(_okButton);
            panel.Children.Add(_labelsList);
            Content = panel;
        }

        /// <summary>Run by OK; the print page sets it.</summary>
        public ICommand ClickOkButton
        {
            get { return _okButton.Command; }
            set { _okButton.Command = value; }
        }

        public bool AnySelected
        {
            get { return _labelsList.SelectedItems.Count > 0; }
        }

        /// <summary>Lists every label of every print of the file recorded in the history, oldest print first.</summary>
        public void LoadPrintedLabelsForFile(CounterHistoryManager historyManager, string filePath)
        {
            _printedLabels.Clear();
            _labelsList.Items.Clear();
            var fileHistory = historyManager?.CountersHistory?.FileHistory.FirstOrDefault(f => string.Equals(f.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
            if (fileHistory == null)
            {
                return;
            }

            foreach (var print in fileHistory.PrintHistory.OrderBy(p => p.PrintTime))
            {
                Design design;
                using (var stream = new MemoryStream(Convert.FromBase64String(print.LabelFiles)))
                {
                    design = new UdfSerializer().Deserialize(stream, out _);
                }

                var region = design?.Regions.FirstOrDefault();
                if (region == null)
                {
                    continue;
                }

                foreach (var labelContent in region.LabelContents.OrderBy(c => c.LabelNumber))
                {
                    var printedLabel = new PrintedLabel(_printedLabels.Count, labelContent.LabelNumber, design, print.PrintTime);
                    _printedLabels.Add(printedLabel);
                    _labelsList.Items.Add(printedLabel);
                }
            }
        }

        /// <summary>Selects the rows of an earlier selection.</summary>
        public void SetupSelectedLabels(SelectedLabelsViewModel selectedLabels)
        {
            _labelsList.SelectedItems.Clear();
            if (selectedLabels == null)
            {
                return;
            }

            foreach (var printedLabel in _printedLabels.Where(l => selectedLabels.LabelsSelected.ContainsKey(l.Index)))
            {
                _labelsList.SelectedItems.Add(printedLabel);
            }
        }

        /// <summary>The selected rows, by row index, each with its label number and printed design.</summary>
        public SelectedLabelsViewModel GetSelectedLabels()
        {
            var selected = new SelectedLabelsViewModel();
            foreach (var printedLabel in _labelsList.SelectedItems.Cast<PrintedLabel>().OrderBy(l => l.Index))
            {
                selected.LabelsSelected[printedLabel.Index] = new KeyValuePair<int, Design>(printedLabel.LabelNumber, printedLabel.Design);
            }

            return selected;
        }

        private sealed class PrintedLabel
        {
            public PrintedLabel(int index, int labelNumber, Design design, DateTime printTime)
            {
                Index = index;
                LabelNumber = labelNumber;
                Design = design;
                PrintTime = printTime;
            }

            public int Index { get; }

            public int LabelNumber { get; }

            public Design Design { get; }

            public DateTime PrintTime { get; }

            public override string ToString()
            {
                return string.Format(CultureInfo.CurrentCulture, "{0:g}  #{1}", PrintTime, LabelNumber + 1);
            }
        }
    }
}
