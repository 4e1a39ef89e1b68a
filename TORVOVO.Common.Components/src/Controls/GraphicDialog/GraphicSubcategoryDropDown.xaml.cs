// Written for the build: one subcategory of a category in the graphics picker (GraphicControl
// fills it, GraphicCategoryDropDown lists it): an optional heading and the subcategory's
// thumbnails in a wrap panel.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    public partial class GraphicSubcategoryDropDown : UserControl
    {
        public static readonly DependencyProperty IncludeHeadingsProperty =
            DependencyProperty.Register(nameof(IncludeHeadings), typeof(bool), typeof(GraphicSubcategoryDropDown));

        public static readonly DependencyProperty WrapPanelWidthProperty =
            DependencyProperty.Register(nameof(WrapPanelWidth), typeof(double), typeof(GraphicSubcategoryDropDown), new PropertyMetadata(500.0));

        public GraphicSubcategoryDropDown()
        {
            InitializeComponent();
        }

        public string SubCategoryName { get; set; }

        public Guid SubCategoryGuid { get; set; }

        /// <summary>The graphics' files, relative to the graphics library.</summary>
        public List<string> GraphicFilesList { get; set; } = new List<string>();

        /// <summary>The thumbnails shown.</summary>
        public ObservableCollection<FrameworkElement> Elements { get; } = new ObservableCollection<FrameworkElement>();

        public bool IncludeHeadings
        {
            get { return (bool)GetValue(IncludeHeadingsProperty); }
            set { SetValue(IncludeHeadingsProperty, value); }
        }

        public double WrapPanelWidth
        {
            get { return (double)GetValue(WrapPanelWidthProperty); }
            set { SetValue(WrapPanelWidthProperty, value); }
        }
    }
}
