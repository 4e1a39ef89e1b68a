/*
 * Forwards each selection change of the filters combo box to the FilterChanged callback, which
 * takes no arguments and is skipped when unset.
 */
using System;
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Open
{
    /// <summary>
    /// Interaction logic for FileFilterControl.xaml
    /// </summary>
    public partial class FileFilterControl : UserControl
    {
        public Action FilterChanged { get; set; }
        public FileFilterControl()
        {
            InitializeComponent();
            FiltersComboBox.SelectionChanged += (sender, args) => { FilterChanged?.Invoke(); };
        }
    }
}
