/*
 * A window that reads and sets the GS1 element strings held by the GS1BarcodeBuilderViewModel in
 * its DataContext, then applies and closes. Callers must assign that DataContext before using the
 * public methods, because the ViewModel getter throws otherwise. When the window unloads, it
 * disposes the view model's DataSourcesVM. ApplyAndClose works whether the window was shown
 * modally or not.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Syranex.GS1.Models;
using Syranex.GS1;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for Gs1BarcodeBuilder.xaml
    /// </summary>
    public partial class Gs1BarcodeBuilder : Window
    {
        #region Properties

        /// <summary>
        /// Throws instead of returning null, so a call made before DataContext is set fails with a
        /// clear message.
        /// </summary>
        private GS1BarcodeBuilderViewModel ViewModel
        {
            get
            {
                return this.DataContext as GS1BarcodeBuilderViewModel
                    ?? throw new InvalidOperationException("Gs1BarcodeBuilder requires a GS1BarcodeBuilderViewModel DataContext.");
            }
        }

        #endregion

        public Gs1BarcodeBuilder()
        {
            InitializeComponent();
            this.Unloaded += Gs1BarcodeBuilder_Unloaded;
        }

        /// <summary>
        /// Uses a soft cast instead of ViewModel, so unloading with a missing or different
        /// DataContext, or a null DataSourcesVM, does nothing instead of throwing.
        /// </summary>
        private void Gs1BarcodeBuilder_Unloaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as GS1BarcodeBuilderViewModel)?.DataSourcesVM?.Dispose();
        }

        public List<Gs1ElementStringData> GetSelectedElementStrings()
        {
            // Returns the view model's SelectedElementStringsData itself; no copy is made here.
            return ViewModel.SelectedElementStringsData;
        }

        public void SetSelectedElementStrings(List<Gs1ElementStringData> selectedElementStrings)
        {
            ViewModel.SetSelectedElementStrings(selectedElementStrings);
        }

        public void ApplyAndClose()
        {
            // The view model's apply step runs first, while the window is still open.
            ViewModel.ApplyButtonClicked();

            // Setting DialogResult throws InvalidOperationException for windows not shown modally.
            try
            {
                DialogResult = true;
            }
            catch (InvalidOperationException)
            {
                // No owner modal loop (Show() without parent).
            }

            // Close runs in both cases, so a window shown without a modal loop is closed as well.
            Close();
        }

        private void OnDragStripMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // WPF's DragMove needs the left button to be pressed, which is why it is guarded
                // by the ChangedButton check.
                DragMove();
            }
        }
    }
}
